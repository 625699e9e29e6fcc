/*
 * Lets a signed-in user submit an external web page as a feed post in two steps. The GET actions
 * fetch the page over HTTP, parse it with HtmlAgilityPack, and pre-fill a UrlInfoViewModel with
 * the page title, meta description and an image found by UtilityService, plus tag choices from the
 * "Category" collection. The POST actions take the edited model, allocate the next FeedPostId from
 * the highest stored id, download the chosen image into Content\FeedImages, and save the post to
 * the "FeedPost" collection. The "submit" pair accepts any public address, while the "submitUrl"
 * pair accepts only bare host names and rejects a title already used by an earlier "submitUrl"
 * post.
 */
using System;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;
using HtmlAgilityPack;
using System.Web.Mvc;
using System.Linq.Expressions;
using DataMongo;
using MongoDB.Bson;
using MongoDB.Driver;
using MVCMongo.Entities;
using WebMatrix.WebData;
using MVCMongo.ViewModel.Submit;
using MVCMongo.Models;

using MVCMongo.Services;

namespace MVCMongo.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, which is what lets the POST actions record
    /// WebSecurity.CurrentUserId as the poster.
    /// </summary>
    [Authorize]
    public class SubmitController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Builds the preview for any public address; a rejected address re-renders Index with a
        /// model error and nothing is fetched.
        /// </summary>
        public ActionResult GetUrlDetail(string url)
        {
           
            #region MyRegion

            UrlInfoViewModel obj = new UrlInfoViewModel();
            if (!UtilityService.IsPublicWebAddress(url))
            {
                ModelState.AddModelError("", "Needed a public web address");
                return View("Index");
            }

            // The request is synchronous and the whole body is read into memory before parsing; an
            // error status or network failure raises from GetResponse and is not handled in this
            // action.
            var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.Method = "GET";
            // Get the response and its stream.
            string s;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                s = reader.ReadToEnd();
            }

            var doc = new HtmlDocument();
            doc.LoadHtml(s);

            // Only the first title element counts, and tag names are compared in lower case so
            // "TITLE" matches too; with no title element, Title stays null.
            obj.Title = doc.DocumentNode.Descendants().Where(x => x.Name.ToLower() == "title")
                                                    .Select(x => x.InnerText).FirstOrDefault();
            // Takes the content attribute of the first meta tag whose name is "description" in any
            // letter case; a matching tag without content yields null.
            obj.Description = doc.DocumentNode.Descendants().Where(x => x.Name.ToLower() == "meta"
                                                              &&
                                                              x.Attributes["name"] != null
                                                              && x.Attributes["name"].Value.ToLower() == "description")
                                                              .Select(x => x.GetAttributeValue("content", null)).FirstOrDefault();

            // The collected src values only decide whether the page has any image at all; the
            // image URL itself comes from GetImageUrlFromSite, which is given the page URL, not
            // this list.
            var imgsrc = doc.DocumentNode.Descendants().Where(x => x.Name.ToLower() == "img" && x.Attributes["src"] != null)
                                                  .Select(x => x.Attributes["src"].Value).ToList<string>();


            if (!string.IsNullOrEmpty(obj.Title))
            {
                // Decoding turns entities such as &amp; into their characters before trimming, and
                // the guard skips a missing or empty value.
                obj.Title = HttpUtility.HtmlDecode(obj.Title).Trim();
            }

            if (!string.IsNullOrEmpty(obj.Description))
            {
                obj.Description = HttpUtility.HtmlDecode(obj.Description).Trim();
            }

            if (imgsrc.Any())
            {
                obj.ImageURl = UtilityService.GetImageUrlFromSite(url);

            }

            #endregion

            var categoryRepo = new RepositoryBaseMongo("Category");
            // The dropdown uses CategoryId as the value and ShortDescription as the text; the tag
            // list reads the collection a second time and keeps each distinct Tag once.
            ViewBag.CategoryList = new SelectList(categoryRepo.GetAll<Category>(), "CategoryId", "ShortDescription");
            ViewBag.TagList = categoryRepo.GetAll<Category>().Select(x => x.Tag).Distinct().ToList();

            return View("_partialGetUrlInfo", obj);

        }

        /// <summary>
        /// Saves the edited preview as a "submit" post; GetSubmitUrlPost repeats these steps with
        /// PostType "submitUrl" and a named view.
        /// </summary>
        [HttpPost]
        public ActionResult SubmitUrlPost(UrlInfoViewModel model)
        {
            var feedPostRepo = new RepositoryBaseMongo("FeedPost");
            #region New Code



            var lstFeedPost = feedPostRepo.GetAll<MVCMongo.Models.FeedPost>().ToList<MVCMongo.Models.FeedPost>();
            // Stays 0 for an empty collection; otherwise it becomes the highest FeedPostId, which
            // NextId turns into the id for this post.
            int feedPostid = 0;
            if (lstFeedPost.Any())
            {
                feedPostid = (from x in lstFeedPost select x.FeedPostId).Max();
            }


            feedPostid = feedPostRepo.NextId(feedPostid);

            FeedPost objFeedPost = new FeedPost();
            objFeedPost.Tags = model.Tag;
            objFeedPost.Title = model.Title;
            objFeedPost.SourceLink = model.Url;
            objFeedPost.ShortDescription = model.Description;
            objFeedPost.PostType = "submit";
            objFeedPost.PostByUserId = WebSecurity.CurrentUserId;
            objFeedPost.CategoryId = model.CategoryId;
            objFeedPost.FeedPostId = feedPostid;
            objFeedPost.IsActive = true;
            // ImageURL1 holds only the file name built from the new id and cleaned title; it is
            // null when no image was offered or the download failed.
            if (model.ImageURl != null)
            {
                string directoryPath = AppDomain.CurrentDomain.BaseDirectory + "Content\\FeedImages\\";
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }

                string urlLocation = AppDomain.CurrentDomain.BaseDirectory + "Content\\FeedImages\\" + objFeedPost.FeedPostId + "-" + UtilityService.RemoveSpecialCharacters(objFeedPost.Title) + ".jpg";

                bool isDownloadSuccessed = UtilityService.DownloadImageFromUrl(model.ImageURl, urlLocation);
                if (isDownloadSuccessed)
                {
                    objFeedPost.ImageURL1 = objFeedPost.FeedPostId + "-" + UtilityService.RemoveSpecialCharacters(objFeedPost.Title) + ".jpg";
                }
                else
                {
                    objFeedPost.ImageURL1 = null;
                }
            }
            else
            {
                objFeedPost.ImageURL1 = null;
            }

            // PublishDate is stored as text, formatted by ToLongDateString under the server's
            // current culture, not as a DateTime.
            objFeedPost.PublishDate = DateTime.UtcNow.ToLongDateString();
            feedPostRepo.InsertOrUpdate<FeedPost>(objFeedPost);
            #endregion


            // Renders the default view for this action with the saved post as its model.
            return View(objFeedPost);
        }


        /// <summary>
        /// Shows the empty form whose address is then sent to GetSubmitUrlDetail.
        /// </summary>
        public ActionResult SubmitUrl()
        {

            Url_Info objurl = new Url_Info();
            return View(objurl);
        }

        public ActionResult GetSubmitUrlDetail(string url)
        {
           
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "http://" + url;
            }

            Uri urltoString = new Uri(url);
            // Splitting AbsolutePath on '/' admits only a bare host: "/" gives two empty parts and
            // passes, while "/news" gives a non-empty second part and "/a/b" gives three parts, so
            // both are rejected, as is any non-public address.
            var t = urltoString.AbsolutePath.Split('/');
            if (t.Count() > 2 || t[1].Length > 0 || !UtilityService.IsPublicWebAddress(url))
            {
                ModelState.AddModelError("", "Needed only Valid HostName");
                return View("SubmitUrl");
            }
            #region MyRegion

            UrlInfoViewModel obj = new UrlInfoViewModel();
            var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.Method = "GET";
            // Get the response and its stream.
            string s;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                s = reader.ReadToEnd();
            }
            var doc = new HtmlDocument();
            doc.LoadHtml(s);

            obj.Title = doc.DocumentNode.Descendants().Where(x => x.Name.ToLower() == "title")
                                                    .Select(x => x.InnerText).FirstOrDefault();
            obj.Description = doc.DocumentNode.Descendants().Where(x => x.Name.ToLower() == "meta"
                                                              &&
                                                              x.Attributes["name"] != null
                                                              && x.Attributes["name"].Value.ToLower() == "description")
                                                              .Select(x => x.GetAttributeValue("content", null)).FirstOrDefault();
            var imgsrc = doc.DocumentNode.Descendants().Where(x => x.Name.ToLower() == "img" && x.Attributes["src"] != null)
                                                  .Select(x => x.Attributes["src"].Value).ToList<string>();

            var feedPostRepo = new RepositoryBaseMongo("FeedPost");
            if (!string.IsNullOrEmpty(obj.Title))
            {
                obj.Title = HttpUtility.HtmlDecode(obj.Title).Trim();
            }

            if (!string.IsNullOrEmpty(obj.Description))
            {
                obj.Description = HttpUtility.HtmlDecode(obj.Description).Trim();
            }





            if (imgsrc.Any())
            {
                obj.ImageURl = UtilityService.GetImageUrlFromSite(url);


            }

            #endregion

            #region NewCode From DbRepo

            // Rejects the page when an earlier "submitUrl" post already has the same decoded,
            // trimmed title; posts of type "submit" are not checked, and this check runs only
            // after the page has been fetched.
            if (feedPostRepo.GetAll<MVCMongo.Models.FeedPost>().Where(x => x.PostType == "submitUrl").Select(x => x.Title).Contains(obj.Title))
            {
                ModelState.AddModelError("", "Already Exist");
                return View("SubmitUrl");
            }



            #endregion


            var categoryRepo = new RepositoryBaseMongo("Category");
            // Unlike GetUrlDetail, only the tag list is supplied here; no category dropdown is
            // placed in ViewBag.
            ViewBag.TagList = categoryRepo.GetAll<Category>().Select(x => x.Tag).Distinct().ToList();

            return View("_partialGetSubmitUrlInfo", obj);

        }

        /// <summary>
        /// Host-only counterpart of SubmitUrlPost; the "submitUrl" PostType it stores is what the
        /// duplicate-title check in GetSubmitUrlDetail searches for.
        /// </summary>
        [HttpPost]
        public ActionResult GetSubmitUrlPost(UrlInfoViewModel model)
        {
            var feedPostRepo = new RepositoryBaseMongo("FeedPost");
            #region New Code



            var lstFeedPost = feedPostRepo.GetAll<MVCMongo.Models.FeedPost>().ToList<MVCMongo.Models.FeedPost>();
            int feedPostid = 0;
            if (lstFeedPost.Any())
            {
                feedPostid = (from x in lstFeedPost select x.FeedPostId).Max();
            }


            // NextId receives the current highest id, e.g. 41 when the largest stored FeedPostId
            // is 41, or 0 for an empty collection.
            feedPostid = feedPostRepo.NextId(feedPostid);

            FeedPost objFeedPost = new FeedPost();
            objFeedPost.Tags = model.Tag;
            objFeedPost.Title = model.Title;
            objFeedPost.SourceLink = model.Url;
            objFeedPost.ShortDescription = model.Description;
            objFeedPost.PostType = "submitUrl";
            objFeedPost.PostByUserId = WebSecurity.CurrentUserId;
            objFeedPost.CategoryId = model.CategoryId;
            objFeedPost.FeedPostId = feedPostid;
            objFeedPost.IsActive = true;
            if (model.ImageURl != null)
            {
                string directoryPath = AppDomain.CurrentDomain.BaseDirectory + "Content\\FeedImages\\";
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }
                // Same naming as in SubmitUrlPost: the new id, a dash, the cleaned title and
                // ".jpg", written into Content\FeedImages.
                string urlLocation = AppDomain.CurrentDomain.BaseDirectory + "Content\\FeedImages\\" + objFeedPost.FeedPostId + "-" + UtilityService.RemoveSpecialCharacters(objFeedPost.Title) + ".jpg";

                bool isDownloadSuccessed = UtilityService.DownloadImageFromUrl(model.ImageURl, urlLocation);
                if (isDownloadSuccessed)
                {
                    objFeedPost.ImageURL1 = objFeedPost.FeedPostId + "-" + UtilityService.RemoveSpecialCharacters(objFeedPost.Title) + ".jpg";
                }
                else
                {
                    objFeedPost.ImageURL1 = null;
                }
            }
            else
            {
                objFeedPost.ImageURL1 = null;
            }

            // Stored as culture-formatted text of the current UTC date, like the "submit" flow.
            objFeedPost.PublishDate = DateTime.UtcNow.ToLongDateString();
            feedPostRepo.InsertOrUpdate<FeedPost>(objFeedPost);
            #endregion


            // Names the "SubmitUrlPost" view because this action's own name does not match it.
            return View("SubmitUrlPost", objFeedPost);
        }
    }

}
