/*
 * Serves feed posts with their latest comments and stores new feed comments over Web API. GetPosts
 * picks FeedPost records by feed type and orders them. It shapes each post into a view object with
 * links, like data, share scripts and its two newest comments, and returns at most 30.
 * PostPostComment stamps a comment with the current user, the UTC time and a new CommentId, saves
 * it to FeedComment and replies 201 Created with the author's avatar path. Both actions load whole
 * collections and filter them in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using MVCMongo.Entities;
using MVCMongo.Models;
using System.Configuration;
using DataMongo;
using MVCMongo.Services;
using WebMatrix.WebData;
using System.Web;

namespace MVCMongo.Controllers
{
    public class FeedsCommentController : ApiController 
    {
        /// <summary>
        /// The share links built in GetPosts start with these prefixes, followed by the site's
        /// ShareLinkUrl, /Feed/, the post id and the title.
        /// </summary>
        private string fbBaseUrl = "http://www.facebook.com/sharer.php?u=";
        private string twitterUrl = "http://twitter.com/home?status=";

        // GET api/<controller> for FeedComment
        public object GetPosts(int feedtype, int CategoryId)
        {
            var Feedconnection = new RepositoryBaseMongo("UserPost");
            var fc = new RepositoryBaseMongo("FeedComment");
            int userId = WebSecurity.GetUserId(WebSecurity.CurrentUserName);
            var Postconnection = new RepositoryBaseMongo("FeedPost");
            var userconnection = new RepositoryBaseMongo("Users");
            // ShareLinkUrl must exist in appSettings; if the key is missing, the ToString call
            // throws a NullReferenceException.
            string shareconnection =
                 ConfigurationManager.AppSettings["ShareLinkUrl"].ToString() + "/Feed/";
            // Feed types 1 and 2 take every post, 3 takes every post by views, 4 takes only
            // upcoming posts and 5 takes one CategoryId. Any other value leaves the list empty, so
            // the result is empty.
            List<FeedPost> posts = new List<FeedPost>();
            if (feedtype == 1 || feedtype == 2)
            {
                posts = Postconnection.GetAll<FeedPost>().ToList();
            }
            if (feedtype == 3)
            {
                // Ordered by views here; the reorder below keeps views first for this type and
                // orders equal views by FeedPostId descending.
                posts = Postconnection.GetAll<FeedPost>().OrderByDescending(x => x.NumberofViews).ToList();
            }
            if (feedtype == 4)
            {
                posts = Postconnection.GetAll<FeedPost>().Where(x => x.IsUpcoming == true).ToList();
            }
            if (feedtype == 5)
            {
                posts = Postconnection.GetAll<FeedPost>().Where(x => x.CategoryId == CategoryId).ToList();
            }

            // Types other than 3 sort on a constant key of 0, so only FeedPostId descending
            // decides their order; ids 4, 9 and 6 come out as 9, 6, 4. For type 3, posts with 50,
            // 50 and 80 views and ids 1, 2 and 3 come out as 3, 2, 1.
            var resultList = posts.OrderByDescending(feed => feedtype == 3 ? feed.NumberofViews : 0).ThenByDescending(feed => feed.FeedPostId).Select(feed =>
                new
                {
                    ImageURL1 = ConfigurationManager.AppSettings["ImageLinkUrl"] + feed.ImageURL1,
                    Title = feed.Title,
                    Source = UtilityService.GetSourceNameById(feed.SourceId),
                    ShortDescription = feed.ShortDescription,
                    FeedPostId = feed.FeedPostId,
                    LikeCount = UtilityService.GetFeedLikeCount(feed.FeedPostId),
                    IsLiked = UtilityService.GetLikeOrUnlike(feed.FeedPostId),
                    PublishDate = feed.PublishDate,
                    URL = "/Feed/" + feed.FeedPostId + "/" + UtilityService.RemoveSpecialCharacters(feed.Title),
                    ShareUrlFb = "javascript:popup_share('" + fbBaseUrl + shareconnection + feed.FeedPostId + "/" + feed.Title.Replace("'", "`") + "&t=Share',800,320)",
                    ShareUrlTwitter = "javascript:popup_share('" + twitterUrl + shareconnection + feed.FeedPostId + "/" + feed.Title.Replace("'", "`") + "',800,320)",
                    Comments = (from comment in fc.GetAll<FeedComment>()
                               join userimagecomment in userconnection.GetAll<Users>().ToList() on comment.UserId equals userimagecomment.UserId
                               where comment.FeedId == feed.FeedPostId
                               orderby comment.CommentedOn descending
                               select new
                               {
                                   // The join with Users on UserId drops comments whose author has
                                   // no Users record. The two newest comments by CommentedOn are
                                   // kept and then listed by ascending CommentId. The Users
                                   // collection is loaded again for every post. Single quotes in
                                   // titles above become backticks so they cannot end the quoted
                                   // popup_share argument.
                                   CommentedBy = comment.Name,
                                   CommentedByAvatar = "/Content/UserProfile/User/" + userimagecomment.ImageUrl,
                                   CommentedOn = comment.CommentedOn,
                                   CommentId = comment.CommentId,
                                   Description = comment.Description,
                                   FeedId = comment.FeedId
                               }).Take(2).OrderBy(x => x.CommentId),
                    NoOfComments = "Comment ( " + UtilityService.GetCommentCount(feed.FeedPostId) + " )"
                }).AsEnumerable().Take(30);

            // resultList is deferred. The projection, including the UtilityService calls and the
            // comment join, runs only for the first 30 posts, when the response is serialized.
            return resultList;
        }
 
        public HttpResponseMessage PostPostComment(FeedComment feedComment)
        {
            var userconnection = new RepositoryBaseMongo("Users");
            var query = userconnection.GetAll<Users>();
            // The author is matched on CurrentUserId. If there is no match, a new Users object is
            // used, and the avatar path takes its ImageUrl.
            var userimage = query.Where(u => u.UserId == WebSecurity.CurrentUserId).ToList();
            var userimageurl = new Users();

            if (userimage.Count > 0)
            {
                userimageurl = userimage[0];
            }
            feedComment.CommentedOn = DateTime.UtcNow;
            var feedcomment = new RepositoryBaseMongo("FeedComment");
            // The next id is the largest existing CommentId plus one. With ids 3, 7 and 9 stored,
            // the new comment gets 10, and an empty collection gives 1. Two concurrent posts that
            // read the same maximum still get different ids.
            var List = feedcomment.GetAll<FeedComment>().ToList();
            int Max = 0;
            // The Any check avoids calling Max on an empty list, which would throw.
            if (List.Any())
            {
                Max = List.Max(x => x.CommentId);
            }

            Max = feedcomment.NextId(Max);

            feedComment.CommentId = Max;

            // Name and UserId come from the signed-in user and overwrite any client values. Name
            // is also returned as CommentedBy in the reply.
            feedComment.Name = UtilityService.GetCurrentUserFullName(WebSecurity.CurrentUserId);
            feedComment.UserId = WebSecurity.CurrentUserId;
            // The comment is saved before the response is built, so a failure in Url.Link below
            // happens after the comment is already stored.
            feedcomment.InsertOrUpdate(feedComment);

            var newPostComment = new
            {
                CommentedBy = feedComment.Name,
                CommentedByAvatar = "/Content/UserProfile/User/" + userimageurl.ImageUrl,
                CommentedOn = feedComment.CommentedOn,
                CommentId = feedComment.CommentId,
                Description = feedComment.Description,
                FeedId = feedComment.FeedId


            };
            // The Location header points at the DefaultApi route with the new CommentId as its id.
            var response = Request.CreateResponse(HttpStatusCode.Created, newPostComment);

            // Set the Location header: 
            response.Headers.Location =
                new Uri(Url.Link("DefaultApi", new { id = feedComment.CommentId }));
            return response;
        }


    }
}
