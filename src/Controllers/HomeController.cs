/*
 * Serves the site's public pages and AJAX endpoints for feed posts, categories, sources, comments
 * and likes, all backed by MongoDB through RepositoryBaseMongo. Each action builds its own
 * repository from a string matching the entity it reads, fetches the whole set with GetAll, then
 * filters, sorts and pages it with LINQ before passing it to a view, partial view or JSON result.
 * The comment and like actions assign a new numeric id by taking the highest existing id (0 when
 * the set is empty) and passing it to NextId before calling InsertOrUpdate. No state is shared
 * between actions except the current user id captured in a field.
 */
using System.Linq;
using System.Web.Mvc;
using MVCMongo.Models;
using DataMongo;
using MVCMongo.Services;
using WebMatrix.WebData;
using MVCMongo.ViewModel;
using MVCMongo.Entities;

namespace MVCMongo.Controllers
{
    public class HomeController : Controller
    {

        /// <summary>
        /// Read once when the controller instance is constructed, which in ASP.NET MVC happens per
        /// request, so it holds the id of the user making that request.
        /// </summary>
        private readonly int _userId = WebSecurity.CurrentUserId;
        public ActionResult Index()
        {
            ViewBag.Message = "Modify this template to jump-start your ASP.NET MVC application.";
            var repository = new RepositoryBaseMongo("FeedPost");
            // FeedList keeps only posts with an ImageURL1, newest FeedPostId first, up to 20;
            // UpComingFeedList sorts every post by IsUpcoming descending and is left as a deferred
            // query that runs when the view enumerates it.
            FeedListViewModel fvm = new FeedListViewModel
            {
                FeedList = repository.GetAll<FeedPost>().Where(f => f.ImageURL1 != null).OrderByDescending(x => x.FeedPostId).Take(20).ToList(),
                UpComingFeedList = repository.GetAll<FeedPost>().OrderByDescending(x => x.IsUpcoming).Take(20)

            };
            return View(fvm);
        }

        public ActionResult Latest()
        {
            return View();
        }

        public ActionResult Hot()
        {
            return View();
        }
        
        public ActionResult Upcoming()
        {
            return View();
        }

        public ActionResult Category(int id, string categoryname)
        {
            // Only the id reaches the view, through ViewBag.
            ViewBag.CategoryId = id;
            return View();   
        }


        public ActionResult CategoryList()
        {
            var repository = new RepositoryBaseMongo("Category");
            var categoryCollection = repository.GetAll<Category>();

            // Returns every category as a partial, for embedding in other pages.
            return PartialView(categoryCollection);
        }
        public ActionResult Feed(int id, string title)
        {
            var repository = new RepositoryBaseMongo("FeedPost");
            var feedPostList = repository.GetAll<FeedPost>().Where(f => f.FeedPostId == id).ToList();
            // An empty FeedPost stands in when no post matches the id, so the ViewBag values below
            // are that object's defaults instead of throwing on an empty list.
            FeedPost fp = new FeedPost();
            if (feedPostList.Count > 0 )
            {
                fp = feedPostList[0];
            }
            ViewBag.FeedUrl = fp.SourceLink;
            ViewBag.FeedTitle = fp.Title;
            return View();
        }

        public ActionResult FeedComment(int id, string title)
        {
            var repository = new RepositoryBaseMongo("FeedPost");
            var feedPostList = repository.GetAll<FeedPost>().Where(f => f.FeedPostId == id).ToList();
            FeedPost fp = new FeedPost();
            if (feedPostList.Count > 0)
            {
                fp = feedPostList[0];
            }
            ViewBag.FeedUrl = fp.SourceLink;
            ViewBag.FeedTitle = fp.Title;
            
            // Unlike Feed, the post itself is passed as the model as well as through ViewBag.
            return View(fp);
        }

        public ActionResult GetFeedComments(int feedid)
        {
            var repository = new RepositoryBaseMongo("FeedComment");
            FeedCommentViewModel fcvm = new FeedCommentViewModel();
            // A ReplyCommentId of 0 marks a top-level comment; any other value marks a reply, so
            // the two queries split one feed's comments into disjoint lists.
            fcvm.ParentComments = repository.GetAll<FeedComment>().Where(f => f.FeedId == feedid && f.ReplyCommentId == 0).ToList();
            fcvm.ChildcomComments = repository.GetAll<FeedComment>().Where(f => f.FeedId == feedid && f.ReplyCommentId != 0).ToList();
            return PartialView(fcvm);
        }

        public ActionResult WriteComment(int feedId)
        {
            // Prefills FeedId so the posted form carries it back to the POST overload.
            FeedComment fc = new FeedComment();
            fc.FeedId = feedId;
            return PartialView(fc);
        }
        public ActionResult ReplyComment(int commentId, int feedId)
        {
            // Both ids go into the model so the POST overload stores the reply under the right
            // feed and parent comment.
            FeedComment fc = new FeedComment();
            fc.FeedId = feedId;
            fc.ReplyCommentId = commentId;
            return View(fc);
        }
        [HttpPost]
        public ActionResult ReplyComment(FeedComment feedcomment)
        {
            var repository = new RepositoryBaseMongo("FeedComment");
            // The server sets the timestamp in UTC, replacing any CommentedOn value in the post.
            feedcomment.CommentedOn = System.DateTime.UtcNow;
            int maxCommentId = 0;
            // All comments across all feeds are loaded, because the new id must exceed the largest
            // CommentId in the collection, not just in this feed.
            var commentCollection = repository.GetAll<FeedComment>().ToList();
            if (commentCollection.Any())
            {
                maxCommentId = commentCollection.Max(x => x.CommentId);
            }
            maxCommentId = repository.NextId(maxCommentId);
            feedcomment.CommentId = maxCommentId;

            repository.InsertOrUpdate(feedcomment);
            // Redirects to the comment page of the same feed, built from the FeedId that came with
            // the form.
            return RedirectToAction("FeedComment", "Home", new { id = feedcomment.FeedId });
        }

        [HttpPost]
        public ActionResult WriteComment(FeedComment feedcomment)
        {
            var repository = new RepositoryBaseMongo("FeedComment");
            // Same id assignment and save as the reply POST; whether the comment is a reply
            // depends only on the ReplyCommentId bound from the form.
            feedcomment.CommentedOn = System.DateTime.UtcNow;
            int maxCommentId = 0;
            var commentCollection = repository.GetAll<FeedComment>().ToList();
            if (commentCollection.Any())
            {
                maxCommentId = commentCollection.Max(x => x.CommentId);
            }
            maxCommentId = repository.NextId(maxCommentId);
            feedcomment.CommentId = maxCommentId;

            repository.InsertOrUpdate(feedcomment);
            return RedirectToAction("FeedComment", "Home", new { id = feedcomment.FeedId });
        }

        public ActionResult LatestFeeds()
        {
            var repository = new RepositoryBaseMongo("FeedPost");
            // The list is materialized before sorting, so ordering and the top-5 cut happen in
            // memory.
            var feedCollection = repository.GetAll<FeedPost>().ToList().OrderByDescending(x => x.FeedPostId).Take(5);
            return PartialView(feedCollection);
        }
        public ActionResult RelatedFeed(int categoryId, int feedpostId)
        {
            var repository = new RepositoryBaseMongo("FeedPost");
            // Posts from the same category, excluding the one being viewed; the first two in
            // stored order are shown.
            var feedCollection = repository.GetAll<FeedPost>().Where(f => f.CategoryId == categoryId && f.FeedPostId != feedpostId).ToList();
            return PartialView(feedCollection.Take(2));
        }

        public ActionResult AllFeeds()
        {
            var repository = new RepositoryBaseMongo("FeedPost");
            var feedCollection = repository.GetAll<FeedPost>().ToList();
            return View(feedCollection);
        }

        public ActionResult Sources()
        {
            var repository = new RepositoryBaseMongo("Source");
            var sourceCollection = repository.GetAll<Source>();
            return View(sourceCollection);
        }

        public ActionResult SourceDetails(int id, string source)
        {
            var repository = new RepositoryBaseMongo("FeedPost");
            // Source with no posts yields an empty list; a missing Source yields a blank Source
            // whose ShortDescription becomes the heading.
            var feedCollection = repository.GetAll<FeedPost>().Where(f => f.SourceId == id).ToList();

            var repsource = new RepositoryBaseMongo("Source");
            var sourceCollection = repsource.GetAll<Source>().Where(f => f.SourceId == id).ToList();

            Source sc = new Source();
            if (sourceCollection.Count > 0)
            {
                sc = sourceCollection[0];
            }

            ViewBag.SourceName = sc.ShortDescription;
            return View(feedCollection);
        }

        public ActionResult Tags()
        {
            var repository = new RepositoryBaseMongo("Category");
            var tagCollection = repository.GetAll<Category>();
            return View(tagCollection);
        }

        public ActionResult TagDetails(int id, string source)
        {
            var repository = new RepositoryBaseMongo("FeedPost");
            // Same lookup as SourceDetails but keyed on CategoryId, and the category's description
            // reuses the ViewBag.SourceName key so both views can read it the same way.
            var feedCollection = repository.GetAll<FeedPost>().Where(f => f.CategoryId == id).ToList();

            var repcategory = new RepositoryBaseMongo("Category");
            var categoryCollection = repcategory.GetAll<Category>().Where(f => f.CategoryId == id).ToList();

            Category sc = new Category();
            if (categoryCollection.Count > 0)
            {
                sc = categoryCollection[0];
            }

            ViewBag.SourceName = sc.ShortDescription;
            return View(feedCollection);
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your app description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }

        public JsonResult FeedLike(int feedId)
        {
            // Anonymous callers get a JSON object with message "false" instead of a count, which
            // the client can use to tell the two cases apart.
            if (Request.IsAuthenticated)
            {
                var repository = new RepositoryBaseMongo("FeedLikes");
                var feedLikesList = repository.GetAll<FeedLikes>().ToList();
                int maxFeedLikes = 0;
                if (feedLikesList.Any())
                {
                    maxFeedLikes = feedLikesList.Max(x => x.FeedLikesId);
                }
                maxFeedLikes = repository.NextId(maxFeedLikes);
                // Reuses this user's existing like for the post if there is one, so repeated likes
                // update a single record; the freshly computed FeedLikesId is written onto it
                // either way.
                FeedLikes fl = feedLikesList.FirstOrDefault(x => x.FeedPostId == feedId && x.UserId == WebSecurity.CurrentUserId) ?? new FeedLikes();
                fl.FeedPostId = feedId;
                fl.FeedLikesId = maxFeedLikes;
                fl.isLiked = true;
                fl.UserId = WebSecurity.CurrentUserId;
                repository.InsertOrUpdate(fl);

                string feedLikeCount = UtilityService.GetFeedLikeCount(fl.FeedPostId);
                // status names the action the button should offer next, so after liking it shows
                // Unlike.
                return Json(new { count = feedLikeCount, status = "Unlike" }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { message = "false" }, JsonRequestBehavior.AllowGet);
            }
        }

        public JsonResult FeedUnlike(int feedId)
        {
            var repository = new RepositoryBaseMongo("FeedLikes");
            // Uses the user id captured at construction and needs no authentication check to run;
            // when no matching like exists nothing is deleted and only the count is returned.
            var feedLikes = repository.GetAll<FeedLikes>().FirstOrDefault(x => x.FeedPostId == feedId && x.UserId == _userId);
            if (feedLikes != null)
            {
                repository.Delete<FeedLikes>(feedLikes._id);
            }

            string feedLikeCount = UtilityService.GetFeedLikeCount(feedId);
            // Returns "Like" as the next action, mirroring FeedLike's "Unlike".
            return Json(new { count = feedLikeCount, status = "Like" }, JsonRequestBehavior.AllowGet);
        }
    }
}
