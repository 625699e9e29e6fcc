/*
 * Records a wall post for the signed-in user and returns it as JSON with a 201 Created status. The
 * post gets the next id derived from the highest stored PostId, is stamped with the current user
 * and UTC time, and is saved to the "UserPost" collection. When the request is marked as a shared
 * feed item (Source "s"), a linked FeedSourceDetail is also saved under the same post id, after
 * its preview image has been downloaded into the site's content folder.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Net.Http;
using System.Net;
using MVCMongo.Entities;
using DataMongo;
using WebMatrix.WebData;
using MVCMongo.Services;
using System.IO;

namespace MVCMongo.Controllers
{
    public class GroupWallPostController : ApiController
    {

        //Post message to wall
        public HttpResponseMessage PostPost(PostViewModel postViewModel)
        {
            var postRepo = new RepositoryBaseMongo("UserPost");
            // Stays 0 when the collection is empty; otherwise it becomes the largest existing
            // PostId, e.g. stored ids 3 and 7 give 7, which is then handed to NextId.
            int postId = 0;
            var lstpost = postRepo.GetAll<MVCMongo.Entities.Post>().ToList<MVCMongo.Entities.Post>();
            if (lstpost.Any())
            {
                postId = (from x in lstpost select x.PostId).Max();
            }

            postId = postRepo.NextId(postId);
            postViewModel.Post.PostedBy = WebSecurity.GetUserId(WebSecurity.CurrentUserName);
            postViewModel.Post.PostedDate = DateTime.UtcNow;
            postViewModel.Post.PostId = postId;
            postViewModel.Post.GroupId = postViewModel.Post.GroupId;
            postViewModel.Post.Message = postViewModel.Post.Message;

            // Any source other than "s", including null, is stored as "p", so only these two
            // values reach the database.
            if (postViewModel.Source == "s")
            {
                postViewModel.Post.Source = postViewModel.Source;
            }
            else
            {
                postViewModel.Post.Source = "p";
            }

            // The post is written before the feed detail, so the detail's UserPostId refers to a
            // post that is already stored.
            postRepo.InsertOrUpdate<MVCMongo.Entities.Post>(postViewModel.Post);


            if (postViewModel.Source == "s")
            {
                var feedSourceDetailRepo = new RepositoryBaseMongo("FeedSourceDetail");
                var obj = new MVCMongo.Entities.FeedSourceDetail();
                obj.UserPostId = postId;
                obj.Body = postViewModel.FeedSourceDetail.Body;
                obj.Title = postViewModel.FeedSourceDetail.Title;
                string directoryPath = AppDomain.CurrentDomain.BaseDirectory + "Content\\UserProfile\\PostShareImage\\";
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }
                // The file name joins the post id and the cleaned title, e.g. post 12 gives "12-"
                // followed by the cleaned title and ".jpg", so two posts with the same title still
                // get separate files.
                string urlLocation = AppDomain.CurrentDomain.BaseDirectory + "Content\\UserProfile\\PostShareImage\\"
                     + postId + "-" + UtilityService.RemoveSpecialCharacters(postViewModel.FeedSourceDetail.Title) + ".jpg";
                bool isDownloadSuccessed = UtilityService.DownloadImageFromUrl(
                    postViewModel.FeedSourceDetail.ImageUrl,
                    urlLocation
                    );
                if (isDownloadSuccessed)
                {
                    // Only the bare file name is stored, not the disk path; when the download
                    // fails, ImageUrl is not assigned.
                    obj.ImageUrl = postId + "-" + UtilityService.RemoveSpecialCharacters(postViewModel.FeedSourceDetail.Title) + ".jpg";
                }
                obj.Embed = postViewModel.FeedSourceDetail.Embed;
                feedSourceDetailRepo.InsertOrUpdate<MVCMongo.Entities.FeedSourceDetail>(obj);
            }

            // The comment count starts at 0 because the post is new, and embed is an empty string
            // unless the post came from a feed source.
            var postrecord = new
            {
                post = postViewModel.Post.Message,
                userId = postViewModel.Post.PostedBy,
                fullname = UtilityService.GetCurrentUserFullName(postViewModel.Post.PostedBy),
                imageUrl = "/Content/UserProfile/User/" + UtilityService.GetCurrentUserImage(postViewModel.Post.PostedBy),
                postedDate = postViewModel.Post.PostedDate,
                postId = postViewModel.Post.PostId,
                totalCommentsOnPost = 0,
                embed = postViewModel.Source == "s" ? postViewModel.FeedSourceDetail.Embed : ""
            };

            var response = Request.CreateResponse(HttpStatusCode.Created, postrecord);
            // The Location header is built from the "DefaultApi" route with the new postId as a
            // route value.
            response.Headers.Location = new Uri(Url.Link("DefaultApi", new { postId = postViewModel.Post.PostId }));
            return response;
        }

    }

}
