using System;
using System.Collections.Generic;
using System.Web.Mvc;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace MVCMongo.Entities
{
    /// <summary>
    /// The preview of a shared link, kept beside the wall post it belongs to.
    /// </summary>
    public class FeedSourceDetail
    {
        public ObjectId _id { get; set; }
        public int UserPostId { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string ImageUrl { get; set; }
        public string Embed { get; set; }
    }

    /// <summary>
    /// A wall post: Source is "p" for a message, "s" for a shared link, or an album's note.
    /// </summary>
    public class Post
    {
        public ObjectId _id { get; set; }
        public int PostId { get; set; }
        public int PostedBy { get; set; }
        public DateTime PostedDate { get; set; }
        public int GroupId { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public int NoOfPhotoUpload { get; set; }
        public int AlbumId { get; set; }
    }

    public class PostViewModel
    {
        public Post Post { get; set; }
        public string Source { get; set; }
        public FeedSourceDetail FeedSourceDetail { get; set; }
    }

    public class PostComment
    {
        public ObjectId _id { get; set; }
        public int CommentId { get; set; }
        public int PostId { get; set; }
        public int CommentedBy { get; set; }
        public DateTime CommentedDate { get; set; }
        public string Message { get; set; }
    }

    public class Group
    {
        public ObjectId _id { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public string Type { get; set; }
    }

    public class GroupMember
    {
        public ObjectId _id { get; set; }
        public int GroupId { get; set; }
        public int MemberID { get; set; }
        public bool IsAdmin { get; set; }
        public DateTime JoinDate { get; set; }
    }

    public class Album
    {
        public ObjectId _id { get; set; }
        public int AlbumId { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
    }

    public class Photos
    {
        public ObjectId _id { get; set; }
        public int PhotoId { get; set; }
        public int AlbumId { get; set; }
        public string PhotoUrl { get; set; }
    }

    public class Company
    {
        public ObjectId _id { get; set; }
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }

        /// <summary>
        /// The CompanyId chosen from ProductServiceCategoryList; zero for "None".
        /// </summary>
        public int ProductServiceCategoryId { get; set; }

        [BsonIgnore]
        public List<SelectListItem> ProductServiceCategoryList { get; set; }
    }
}
