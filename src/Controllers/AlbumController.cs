/*
 * Manages the signed-in user's photo albums, which are kept in MongoDB collections through
 * RepositoryBaseMongo: listing, creating, editing and viewing albums, and deleting photos. The
 * userId field holds the signed-in user's id and is resolved when the controller is constructed.
 * Every listing, ownership check and new record uses it. Images reach an album in two steps.
 * UploadImages first saves each accepted file under a GUID name in a temporary folder. AlbumAdd or
 * AlbumEdit then receives those names, moves the files into a per-album folder and records a
 * Photos document for each one. Album, photo and post ids are all derived from the current maximum
 * in their collection through NextId.
 */
using DataMongo;
using MVCMongo.Entities;
using MVCMongo.ViewModel.Albums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace MVCMongo.Controllers
{
    public class AlbumController : Controller
    {
        //
        // GET: /Album/
        int userId = WebMatrix.WebData.WebSecurity.GetUserId(WebMatrix.WebData.WebSecurity.CurrentUserName);
        public ActionResult Album()
        {
            RepositoryBaseMongo album = new RepositoryBaseMongo("Album");
            // Only albums whose UserId matches the current user are passed to the view.
            var album1 = album.GetAll<Album>().Where(x => x.UserId == userId);
            return View(album1);
        }
        public ActionResult AlbumAdd()
        {
            RepositoryBaseMongo album = new RepositoryBaseMongo("Album");
            Album album1 = new Album();

            return View(album1);
        }
        [HttpPost]
        public ActionResult AlbumAdd(Album model, List<string> picture)
        {
            RepositoryBaseMongo album = new RepositoryBaseMongo("Album");
            int AlbumId = 0;
            // The largest existing AlbumId, or 0 when the collection is empty, is passed to
            // NextId, and the result becomes the new album's id. With albums 3 and 7 stored,
            // NextId receives 7.
            var list = album.GetAll<Album>().ToList();
            if (list.Any())
            {
                AlbumId = list.Max(x => x.AlbumId);
            }

            AlbumId = album.NextId(AlbumId);

            model.AlbumId = AlbumId;
            // Ownership comes from the signed-in user, not from the posted form.
            model.UserId = userId;
            album.InsertOrUpdate(model);

            // Blank entries in picture are ignored. count is the number of real file names and
            // later becomes the post's NoOfPhotoUpload, which is 0 when nothing was uploaded.
            var count = picture.Count(x => !string.IsNullOrEmpty(x));
            if (count != 0)
            {
                foreach (var item in picture.Where(x => !string.IsNullOrEmpty(x)))
                {
                    int photoId = 0;
                    RepositoryBaseMongo userPhoto = new RepositoryBaseMongo("Photos");
                    // The Photos collection is re-read on every iteration because the previous
                    // photo is inserted at the end of its iteration. Each new maximum therefore
                    // includes it, so consecutive photos get distinct ids.
                    var list1 = userPhoto.GetAll<Photos>().ToList();
                    if (list1.Any())
                    {
                        photoId = list1.Max(x => x.PhotoId);
                    }

                    photoId = userPhoto.NextId(photoId);
                    Photos photo = new Photos();
                    // Only the bare file name of the posted entry is kept, so the source lookup
                    // stays inside the temporary folder and the destination stays inside the album
                    // folder.
                    string fileName = Path.GetFileName(item);
                    photo.AlbumId = model.AlbumId;
                    photo.PhotoId = photoId;
                    photo.PhotoUrl = fileName;
                    // Each album's images live in their own folder named after its AlbumId, which
                    // is created on first use.
                    string path = AppDomain.CurrentDomain.BaseDirectory + "Content\\UserProfile\\UserUploadedPic\\Albums\\" + model.AlbumId + "\\";
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    path = Path.Combine(path, fileName);
                    var sourcepathNew = Server.MapPath(Url.Content("~/Content/AlbumImageTemp/" + fileName));
                    // The file is moved out of the temporary folder before its record is inserted.
                    // If the move throws, no Photos document is written for that file.
                    System.IO.File.Move(sourcepathNew, path);
                    userPhoto.InsertOrUpdate(photo);

                }
            }

            // A UserPost entry is written on every add, even when no photos were supplied; in that
            // case NoOfPhotoUpload is 0.
            RepositoryBaseMongo post = new RepositoryBaseMongo("UserPost");
            int PostId = 0;
            var postList = post.GetAll<Post>().ToList();
            Post postDb = new Post();
            if (postList.Any())
            {
                PostId = postList.Max(x => x.PostId);
            }

            PostId = post.NextId(PostId);
            postDb.PostedBy = userId;
            postDb.PostedDate = DateTime.UtcNow;
            postDb.PostId = PostId;
            postDb.NoOfPhotoUpload = count;
            postDb.Source = "added a new Photo";
            postDb.AlbumId = AlbumId;
            post.InsertOrUpdate(postDb);

            return RedirectToAction("Album");

        }
        public ActionResult AlbumEdit(int id)
        {
            AlbumListViewModel model = new AlbumListViewModel();
            RepositoryBaseMongo album = new RepositoryBaseMongo("Album");
            RepositoryBaseMongo photo = new RepositoryBaseMongo("Photos");
            // Album is null when no album has this id, while Photos still holds whatever photos
            // carry that AlbumId.
            model.Album = album.GetAll<Album>().FirstOrDefault(x => x.AlbumId == id);
            model.Photos = photo.GetAll<Photos>().Where(x => x.AlbumId == id).ToList();

            return View(model);
        }
        [HttpPost]
        public ActionResult AlbumEdit(Album album, List<string> picture)
        {
            RepositoryBaseMongo albumDb = new RepositoryBaseMongo("Album");
            var edit = albumDb.GetAll<Album>().Where(f => f.AlbumId == album.AlbumId).ToList();
            // Every stored album with this AlbumId must belong to the current user. If any belongs
            // to someone else, the request ends with 403 before anything is written.
            if (edit.Any(x => x.UserId != userId))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }

            // When a stored album exists, its _id is copied onto the posted album so the write is
            // tied to that document. Otherwise the _id of a freshly constructed Album is used.
            Album album1 = new Album();
            if (edit.Count > 0)
            {
                album1 = edit[0];
            }
            album._id = album1._id;
            // UserId is reset to the current user, so the posted form cannot change ownership.
            album.UserId = userId;
            albumDb.InsertOrUpdate(album);

            var count = picture.Count(x => !string.IsNullOrEmpty(x));
            if (count != 0)
            {
                foreach (var item in picture.Where(x => !string.IsNullOrEmpty(x)))
                {
                    int photoId = 0;
                    RepositoryBaseMongo userPhoto = new RepositoryBaseMongo("Photos");
                    // The collection is re-read on each iteration so that ids stay distinct, for
                    // the same reason as in AlbumAdd.
                    var list1 = userPhoto.GetAll<Photos>().ToList();
                    if (list1.Any())
                    {
                        photoId = list1.Max(x => x.PhotoId);
                    }

                    photoId = userPhoto.NextId(photoId);
                    Photos photo = new Photos();
                    string fileName = Path.GetFileName(item);
                    photo.AlbumId = album.AlbumId;
                    photo.PhotoId = photoId;
                    photo.PhotoUrl = fileName;
                    string path = AppDomain.CurrentDomain.BaseDirectory + "Content\\UserProfile\\UserUploadedPic\\Albums\\" + album.AlbumId + "\\";
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    path = Path.Combine(path, fileName);
                    var sourcepathNew = Server.MapPath(Url.Content("~/Content/AlbumImageTemp/" + fileName));
                    System.IO.File.Move(sourcepathNew, path);
                    userPhoto.InsertOrUpdate(photo);

                }

                // Unlike AlbumAdd, the post is written only when at least one photo was supplied.
                RepositoryBaseMongo post = new RepositoryBaseMongo("UserPost");
                int PostId = 0;
                var postList = post.GetAll<Post>().ToList();
                Post postDb = new Post();
                if (postList.Any())
                {
                    PostId = postList.Max(x => x.PostId);
                }

                PostId = post.NextId(PostId);
                postDb.PostedBy = userId;
                postDb.PostedDate = DateTime.UtcNow;
                postDb.PostId = PostId;
                postDb.NoOfPhotoUpload = count;
                postDb.Source = "added a new Photo";
                postDb.AlbumId = album.AlbumId;
                post.InsertOrUpdate(postDb);
            }
            return RedirectToAction("Album");
        }
        /// <summary>
        /// Saves uploaded images in the temporary folder under new GUID names so that AlbumAdd or
        /// AlbumEdit can later move them by name. It also returns a rendered preview.
        /// </summary>
        [HttpPost]
        public ActionResult UploadImages(IEnumerable<HttpPostedFileBase> attachments)
        {
            string filename = string.Empty;
            string newFileName = string.Empty;
            string extension = string.Empty;
            string name = string.Empty;
            var desPath = AppDomain.CurrentDomain.BaseDirectory + "Content\\AlbumImageTemp\\";
            foreach (var file in attachments)
            {
                // The extension is lowercased before the check, so 'Beach.PNG' passes as '.png'
                // and is saved as '<guid>.png'. Files with other extensions are skipped without
                // error.
                extension = Path.GetExtension(file.FileName).ToLower();
                name = Path.GetFileNameWithoutExtension(file.FileName);
                if (extension == ".jpg" || extension == ".png" || extension == ".jpeg")
                {
                    filename = Guid.NewGuid().ToString();
                    string filenameExtension = filename + extension;
                    string path = AppDomain.CurrentDomain.BaseDirectory + "Content\\AlbumImageTemp\\";
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    path = Path.Combine(path, filenameExtension);
                    file.SaveAs(path);
                    newFileName = filename + extension;
                }
            }
            // These variables hold values from the last file processed. filename and newFileName
            // come from the last accepted image, while extension and name come from the last file
            // of any type. With no accepted image, newFileName is empty and filepath is just the
            // folder path.
            var filepath = "/Content/AlbumImageTemp/" + newFileName;
            // The preview partial is rendered to a string so it can travel inside the JSON
            // response alongside the names.
            var partial = RenderPartialViewToString("_partialImageTemp", filepath);
            return Json(new { file = filename, view = partial, filenameExt = newFileName, extension = extension, name = name, filepath = filepath });
        }
        /// <summary>
        /// Removes a file from the temporary folder; Path.GetFileName keeps the target inside that
        /// folder. Any exception is reported as the string 'false' rather than as an error
        /// response.
        /// </summary>
        public ActionResult DeleteImageTemp(string image)
        {
            try
            {
                var sourcepathNew = Server.MapPath(Url.Content("~/Content/AlbumImageTemp/" + Path.GetFileName(image)));
                System.IO.File.Delete(sourcepathNew);
                return Json("true", JsonRequestBehavior.AllowGet);

            }
            catch (Exception)
            {
                return Json("false", JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Renders a partial view to HTML. An empty viewName falls back to the current action's
        /// name from route data. Because it assigns ViewData.Model, the given model replaces the
        /// controller's model for the rest of the request.
        /// </summary>
        public string RenderPartialViewToString(string viewName, object model)
        {
            if (string.IsNullOrEmpty(viewName))
                viewName = ControllerContext.RouteData.GetRequiredString("action");

            ViewData.Model = model;

            using (StringWriter sw = new StringWriter())
            {
                ViewEngineResult viewResult = ViewEngines.Engines.FindPartialView(ControllerContext, viewName);
                ViewContext viewContext = new ViewContext(ControllerContext, viewResult.View, ViewData, TempData, sw);
                viewResult.View.Render(viewContext, sw);

                return sw.GetStringBuilder().ToString();
            }
        }
        public ActionResult PhotoDelete(int photoId, string con)
        {
            RepositoryBaseMongo photo = new RepositoryBaseMongo("Photos");
            var picture = photo.GetAll<Photos>().ToList().FirstOrDefault(x => x.PhotoId == photoId);
            // A missing photo and a photo in another user's album both give 404, so nothing is
            // deleted unless the album belongs to the current user.
            if (picture == null || !new RepositoryBaseMongo("Album").GetAll<Album>().Any(x => x.AlbumId == picture.AlbumId && x.UserId == userId))
            {
                return HttpNotFound();
            }
            photo.Delete<Photos>(picture._id);
            // con names the action to return to, such as AlbumEdit or AlbumDetails, and it
            // receives the album id as Id.
            return RedirectToAction(con, new { Id = picture.AlbumId });
        }
        public ActionResult AlbumDetails(int Id)
        {
            RepositoryBaseMongo photo = new RepositoryBaseMongo("Photos");
            RepositoryBaseMongo album = new RepositoryBaseMongo("Album");
            var model = photo.GetAll<Photos>().Where(x => x.AlbumId == Id);
            // AlbumName is null when no album has this id, while the photos are still queried by
            // the same id.
            ViewBag.AlbumName = album.GetAll<Album>().Where(x => x.AlbumId == Id).Select(x => x.Name).FirstOrDefault();
            return View(model);
        }

    }
}
