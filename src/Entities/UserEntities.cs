using System;
using MongoDB.Bson;

namespace MVCMongo.Entities
{
    /// <summary>
    /// The profile of an account, kept in the Users collection.
    /// </summary>
    public class Users
    {
        public ObjectId _id { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ImageUrl { get; set; }
    }

    public class UserDetails
    {
        public ObjectId _id { get; set; }
        public int UserDetailsId { get; set; }
        public int UserId { get; set; }
        public string MobileNo { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Religion { get; set; }
        public string AboutYout { get; set; }
        public string FavQuotation { get; set; }
    }

    public class Status
    {
        public ObjectId _id { get; set; }
        public int StatusId { get; set; }
        public int UserId { get; set; }
        public string StatusText { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class FriendRequest
    {
        public ObjectId _id { get; set; }
        public int FriendRequestId { get; set; }
        public int SenderId { get; set; }
        public int ReceiverId { get; set; }
        public DateTime RequestDate { get; set; }
        public bool IsRead { get; set; }
    }

    /// <summary>
    /// An accepted friendship; MyId is the user who accepted the request.
    /// </summary>
    public class FriendList
    {
        public ObjectId _id { get; set; }
        public int FriendListId { get; set; }
        public int MyId { get; set; }
        public int FriendId { get; set; }
        public DateTime AccpetDate { get; set; }
    }

    public class UnFriendList
    {
        public ObjectId _id { get; set; }
        public int UnFriendListId { get; set; }
        public int MyId { get; set; }
        public int FriendId { get; set; }
        public DateTime UnAccpetDate { get; set; }
    }

    /// <summary>
    /// A category that a user follows.
    /// </summary>
    public class FeedandUserMapping
    {
        public ObjectId _id { get; set; }
        public int UserID { get; set; }
        public int CategoryId { get; set; }
    }
}
