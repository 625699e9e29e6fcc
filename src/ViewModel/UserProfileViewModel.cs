/*
 * Groups a Users record and a UserDetails record with a sequence of User_Friend entries, each
 * holding an integer id, a full name and an image URL.
 */
using MVCMongo.Entities;
using MVCMongo.Models;
using System.Collections.Generic;
using System.Web;

namespace MVCMongo.ViewModel
{
    public class UserProfileViewModel
    {
        public Users Users { get; set; }
        public UserDetails UserDetails { get; set; }
        public IEnumerable<User_Friend> UserFriendList { get; set; }
    }

    public class User_Friend
    {
        public int UserId { get; set; }
        public string FullName { get; set; }
        public string ImageUrl { get; set; }
    }
}
