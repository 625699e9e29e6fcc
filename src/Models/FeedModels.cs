using System;
using MongoDB.Bson;

namespace MVCMongo.Models
{
    /// <summary>
    /// A story or site in the feed; PostType tells a submitted story ("submit") from a site
    /// ("submitUrl").
    /// </summary>
    public class FeedPost
    {
        public ObjectId _id { get; set; }
        public int FeedPostId { get; set; }
        public string Title { get; set; }
        public string ShortDescription { get; set; }
        public string ImageURL1 { get; set; }
        public string SourceLink { get; set; }
        public int SourceId { get; set; }
        public int CategoryId { get; set; }
        public string Tags { get; set; }
        public string PostType { get; set; }
        public int PostByUserId { get; set; }
        public bool IsActive { get; set; }
        public bool IsUpcoming { get; set; }
        public int NumberofViews { get; set; }
        public string PublishDate { get; set; }
    }

    /// <summary>
    /// A comment on a feed post; ReplyCommentId is zero for a top-level comment.
    /// </summary>
    public class FeedComment
    {
        public ObjectId _id { get; set; }
        public int CommentId { get; set; }
        public int FeedId { get; set; }
        public int ReplyCommentId { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CommentedOn { get; set; }
    }

    public class FeedLikes
    {
        public ObjectId _id { get; set; }
        public int FeedLikesId { get; set; }
        public int FeedPostId { get; set; }
        public int UserId { get; set; }
        public bool isLiked { get; set; }
    }

    public class Category
    {
        public ObjectId _id { get; set; }
        public int CategoryId { get; set; }
        public string ShortDescription { get; set; }
        public string Tag { get; set; }
    }

    public class Source
    {
        public ObjectId _id { get; set; }
        public int SourceId { get; set; }
        public string ShortDescription { get; set; }
    }
}
