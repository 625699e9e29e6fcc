/*
 * Accepts a new post comment over Web API and stamps it with the signed-in user's id and the
 * current UTC time. It then gets a CommentId from the PostComment collection, saves the comment
 * and replies 201 Created with a display object and a Location link built from that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using MVCMongo.Entities;
using DataMongo;
using MVCMongo.Services;
using WebMatrix.WebData;

namespace MVCMongo.Controllers
{
    public class CommentController : ApiController
    {
        // POST api/<controller>
        public HttpResponseMessage PostPostComment(PostComment postcomment)
        {
            // CommentedBy and CommentedDate are set on the server, so any values the client sent
            // for them are overwritten.
            postcomment.CommentedBy = WebSecurity.GetUserId(WebSecurity.CurrentUserName);
            postcomment.CommentedDate = DateTime.UtcNow;
            var postcommentRepository = new RepositoryBaseMongo("PostComment");
            // This uses the same max plus one numbering as feed comments, kept in a separate
            // collection. An empty collection gives id 1, and concurrent posts get different ids.
            var List = postcommentRepository.GetAll<PostComment>().ToList();
            // Max starts at 0 and is set only when the list has items, because Enumerable.Max
            // throws on an empty sequence.
            int Max = 0;
            if (List.Any())
            {
                Max = List.Max(x => x.CommentId);
            }

            // The result of NextId, given the largest stored id, becomes the new comment's id.
            Max = postcommentRepository.NextId(Max);

            postcomment.CommentId = Max;
            postcommentRepository.InsertOrUpdate(postcomment);

            // In the reply, CommentedByAvatar holds the author's full name and ImageUrl holds the
            // profile image path. Both are looked up from CommentedBy after the insert.
            var newPostComment = new
            {
                CommentedBy = postcomment.CommentedBy,
                CommentedByAvatar = UtilityService.GetCurrentUserFullName(postcomment.CommentedBy),
                ImageUrl = "/Content/UserProfile/User/" + UtilityService.GetCurrentUserImage(postcomment.CommentedBy),
                CommentedOn = postcomment.CommentedDate,
                CommentId = postcomment.CommentId,
                Message = postcomment.Message,
                PostId = postcomment.PostId
            };
            // Url.Link needs a route named DefaultApi, and the new CommentId is passed as its id.
            var response = Request.CreateResponse(HttpStatusCode.Created, newPostComment);

            // Set the Location header: 
            response.Headers.Location =
                new Uri(Url.Link("DefaultApi", new { id = postcomment.CommentId }));
            return response;
        }
    }
}
