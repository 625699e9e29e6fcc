/*
 * Defines two logic-free view-model carriers: one pairs two FeedComment sequences, the other two
 * FeedPost sequences; every property is a settable auto-property defaulting to null.
 */
using MVCMongo.Entities;
using MVCMongo.Models;
using System.Collections.Generic;
using System.Web;


namespace MVCMongo.ViewModel
{
    public class FeedCommentViewModel
    {
        public IEnumerable<FeedComment> ParentComments { get; set; }
        public IEnumerable<FeedComment> ChildcomComments { get; set; }
    }
    public class FeedListViewModel
    {
        public IEnumerable<FeedPost> FeedList { get; set; }
        public IEnumerable<FeedPost> UpComingFeedList { get; set; }
    }
}
