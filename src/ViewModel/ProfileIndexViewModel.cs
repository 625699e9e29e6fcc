/*
 * Bundles statuses, a chat model, a group and a post-type string into one container without
 * behavior.
 */
using MVCMongo.Entities;
using System.Collections.Generic;
using System.Web;

namespace MVCMongo.ViewModel
{
    public class ProfileIndexViewModel
    {
        public IEnumerable<Status> Statuses { get; set; }
        public ChatViewModel ChatModel { get; set; }
        public Group Group { get; set; }
        public string PostType { get; set; }
    }
}
