/*
 * Serves the signed-in user's profile pages, friend handling, status posts, profile editing, link
 * previews and feed settings, with each action opening a RepositoryBaseMongo on a named
 * collection, reading it through GetAll and filtering with LINQ. The userId field, resolved from
 * the WebSecurity login name when the controller is built, scopes the queries and writes of most
 * actions. New records get their numeric id by taking the collection's current maximum id, or 0
 * when it is empty, and passing it to NextId. Index and FriendPost also keep the user's chat
 * registration in step with a chat cookie. StreamData fetches a page, builds a preview, and
 * renders it through RenderPartialViewToString before returning JSON.
 */
namespace MVCMongo.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Mvc;

    using ChatJs.Net;

    using DataMongo;


    using HtmlAgilityPack;

    using MVCMongo.Code;
    using MVCMongo.Code.LongPolling.Chat;
    using MVCMongo.Code.SignalR;
    using MVCMongo.Entities;
    using MVCMongo.Models;
    using MVCMongo.Services;
    using MVCMongo.ViewModel;
    using WebMatrix.WebData;

    /// <summary>
    /// The profile controller.
    /// </summary>
    [Authorize]
    public class ProfileController : Controller
    {
        /// <summary>
        /// The user id.
        /// </summary>
        private int userId = WebSecurity.GetUserId(WebSecurity.CurrentUserName);

        /// <summary>
        /// The index.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult Index()
        {
            // The cookie is read before any branch so that the second branch can tell whether the
            // chat identity stored on this browser still matches a registered chat user.
            ChatUser chatUser = ChatHelper.GetChatUserFromCookie(this.Request);
            RepositoryBaseMongo repositoryBaseStatus = new RepositoryBaseMongo("Status");
            // Statuses from all users are shown, not just this user's, with soft-deleted ones
            // (IsDeleted) filtered out and the newest first.
            var statuses = repositoryBaseStatus.GetAll<Status>().Where(x => !x.IsDeleted).OrderByDescending(x => x.CreatedDate);
            var profileIndexViewModel = new ProfileIndexViewModel();
            profileIndexViewModel.Statuses = statuses;
            profileIndexViewModel.ChatModel = null;
            // PostType "1" marks this view model as coming from Index; FriendPost builds the same
            // model but ends with "2".
            profileIndexViewModel.PostType = "1";

            // First branch: the login email is already known to the chat hub, so no new chat user
            // or cookie is created and only the view model is filled.
            if (ChatHub.IsEmailInChatUser(WebSecurity.CurrentUserName))
            {
                // The picture URL joins the fixed profile image folder with the file name that
                // UtilityService returns for this login name.
                profileIndexViewModel.ChatModel = new ChatViewModel()
                {
                    IsUserAuthenticated = true,
                    UserId = this.userId,
                    UserName = WebSecurity.CurrentUserName,
                    UserProfilePictureUrl = @"/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName)
                };

                return this.View(profileIndexViewModel);
            }

            // Second branch: a chat cookie exists but the email was not found in the hub.
            if (chatUser != null)
            {
                // Someone else has an active cookie on this computer
                // Removed the cookie
                if (!ChatHub.IsUserRegistered(chatUser))
                {
                    // The stale cookie is dropped and the action runs again, so the next request
                    // has no cookie and, unless the email is registered by then, reaches the
                    // registration branch below.
                    ChatHelper.RemoveCookie(this.Response);
                    return this.RedirectToAction("Index");
                }

                profileIndexViewModel.ChatModel = new ChatViewModel()
                {
                    IsUserAuthenticated = true,
                    UserId = this.userId,
                    UserName = WebSecurity.CurrentUserName,
                    UserProfilePictureUrl = @"/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName)
                };

                return this.View(profileIndexViewModel);
            }

            // Third branch: no chat registration and no cookie, so a new chat user is built from
            // the current account, with the full name and image looked up by numeric user id.
            var user = new ChatUser
                {
                    Name = UtilityService.GetCurrentUserFullName(WebSecurity.CurrentUserId),
                    Email = WebSecurity.CurrentUserName,
                    ProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetCurrentUserImage(WebSecurity.CurrentUserId),
                    Id = new Random().Next(100000),
                    Status = ChatUser.StatusType.Available,
                    RoomId = "chatjs-room"
                };

            // The user is registered with the hub, then added to the shared "chatjs-room", which
            // SetupRoomIfNonexisting creates first so the Rooms indexer finds it.
            ChatHub.RegisterNewUser(user);
            ChatServer.SetupRoomIfNonexisting("chatjs-room");
            ChatServer.Rooms["chatjs-room"].RegisterNewUser(user);

            // The cookie written here is what GetChatUserFromCookie reads on later requests to
            // reach the second branch.
            ChatHelper.CreateNewUserCookie(this.Response, user);

            profileIndexViewModel.ChatModel = new ChatViewModel()
            {
                IsUserAuthenticated = true,
                UserId = this.userId,
                UserName = WebSecurity.CurrentUserName,
                UserProfilePictureUrl = @"/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName)
            };

            return this.View(profileIndexViewModel);
        }

        /// <summary>
        /// The search.
        /// </summary>
        /// <param name="search">
        /// The search.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult Search(string search)
        {
            // Lists other users the current user is not yet linked to, narrowed by a
            // case-insensitive match on first or last name.
            RepositoryBaseMongo repositoryBaseMongoUser = new RepositoryBaseMongo("Users");
            RepositoryBaseMongo repositoryBaseFriendList = new RepositoryBaseMongo("FriendList");
            // Every user except the current one is a candidate before friend links are removed.
            var users = repositoryBaseMongoUser.GetAll<Users>().ToList().Where(x => x.UserId != this.userId);
            // A friend link may name this user on either side, so both MyId and FriendId are
            // checked.
            var friendLists = repositoryBaseFriendList.GetAll<FriendList>().Where(x => x.MyId == this.userId || x.FriendId == this.userId).ToList();

            if (friendLists.Any())
            {
                var frendId = friendLists.Select(x => x.FriendId).ToList();
                var myId = friendLists.Select(x => x.MyId).ToList();

                // Both sides of every link are excluded; the current user's own id lands in these
                // lists too, but it was already removed above.
                users = users.Where(x => !frendId.Contains(x.UserId) && !myId.Contains(x.UserId));
            }

            // A null search becomes an empty string, and because every string contains "", an
            // empty search returns all remaining candidates.
            search = (search ?? string.Empty).ToLower();
            // Null names are treated as empty, so a user with no first name can still match on
            // last name; for example "ann" matches "Joanne" but not "Anders"? No—"Anders"
            // lowercases to "anders", which does not contain "ann", while "Joanne" does.
            var profile = users.Where(x => (x.FirstName ?? string.Empty).ToLower().Contains(search) || (x.LastName ?? string.Empty).ToLower().Contains(search)).ToList();
            return this.View(profile);
        }

        /// <summary>
        /// The friend request.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult FriendRequest(int id)
        {
            // Records a friend request from the current user to the user whose id is given, then
            // returns to Index.
            RepositoryBaseMongo friendRequestList = new RepositoryBaseMongo("FriendRequest");
            List<FriendRequest> friendRequests = friendRequestList.GetAll<FriendRequest>().ToList();
            int maxId = 0;
            if (friendRequests.Any())
            {
                // The new id is derived from the highest FriendRequestId in the collection; with
                // no requests the start value is 0.
                maxId = friendRequests.Max(x => x.FriendRequestId);
            }

            maxId = friendRequestList.NextId(maxId);
            FriendRequest friendRequest = new FriendRequest();
            friendRequest.RequestDate = DateTime.UtcNow;
            friendRequest.SenderId = this.userId;
            friendRequest.ReceiverId = id;
            friendRequest.FriendRequestId = maxId;

            // Each call inserts a new request record; the request starts unread (IsRead is not set
            // here).
            friendRequestList.InsertOrUpdate(friendRequest);

            return this.RedirectToAction("Index");
        }

        /// <summary>
        /// The notification.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult Notification()
        {
            // The pending requests for this user come from UtilityService and are rendered in the
            // notification partial.
            List<FriendRequest> friendRequests = UtilityService.FriendRequestList(this.userId);
            return this.PartialView("_partialNotification", friendRequests);
        }

        /// <summary>
        /// The notification off.
        /// </summary>
        /// <param name="friendRId">
        /// The friend r id.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult NotificationOff(int friendRId, string type)
        {
            // Handles a reply to a friend request; friendRId is a FriendRequestId, and type
            // selects what is recorded besides marking it read.
            RepositoryBaseMongo friendRequestList = new RepositoryBaseMongo("FriendRequest");
            // The request must be addressed to the current user, so an id belonging to someone
            // else's request matches nothing and only the redirect happens.
            List<FriendRequest> friendRequests = friendRequestList.GetAll<FriendRequest>().Where(f => f.FriendRequestId == friendRId && f.ReceiverId == this.userId).ToList();
            if (friendRequests.Any())
            {
                var friendRequest = friendRequests.FirstOrDefault();
                // The request is marked read whatever the type, so it is updated even when type is
                // neither "c" nor "n".
                friendRequest.IsRead = true;
                friendRequestList.InsertOrUpdate(friendRequest);
                // Type "c" adds a FriendList link with the current user as MyId and the sender as
                // FriendId, stamped with the UTC accept time.
                if (type == "c")
                {
                    RepositoryBaseMongo friendList = new RepositoryBaseMongo("FriendList");
                    var friendLists = friendList.GetAll<FriendList>().ToList();
                    int maxId = 0;
                    if (friendLists.Any())
                    {
                        maxId = friendLists.Max(x => x.FriendListId);
                    }

                    // The FriendList id follows the same max-then-NextId pattern as other inserts
                    // in this controller.
                    maxId = friendList.NextId(maxId);
                    FriendList friendList1 = new FriendList();
                    friendList1.FriendListId = maxId;
                    friendList1.MyId = this.userId;
                    friendList1.FriendId = friendRequest.SenderId;
                    friendList1.AccpetDate = DateTime.UtcNow;
                    friendList.InsertOrUpdate(friendList1);
                }

                // Type "n" instead records the sender in UnFriendList with the current user as
                // MyId, stamped with UnAccpetDate.
                if (type == "n")
                {
                    RepositoryBaseMongo unFriendList = new RepositoryBaseMongo("UnFriendList");
                    var unFriendLists = unFriendList.GetAll<UnFriendList>().ToList();
                    int maxId = 0;
                    if (unFriendLists.Any())
                    {
                        maxId = unFriendLists.Max(x => x.UnFriendListId);
                    }

                    maxId = unFriendList.NextId(maxId);
                    UnFriendList friendList1 = new UnFriendList();
                    friendList1.UnFriendListId = maxId;
                    friendList1.MyId = this.userId;
                    friendList1.FriendId = friendRequest.SenderId;
                    friendList1.UnAccpetDate = DateTime.UtcNow;
                    unFriendList.InsertOrUpdate(friendList1);
                }
            }

            // All outcomes, including no matching request, end on Index.
            return this.RedirectToAction("Index");
        }

        /// <summary>
        /// The friend list.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult FriendList()
        {
            // Returns at most five links where the current user is on either side, taken in the
            // order GetAll yields them; FriendListAll shows them all.
            RepositoryBaseMongo friendList = new RepositoryBaseMongo("FriendList");
            var friendLists = friendList.GetAll<FriendList>().Where(x => x.MyId == this.userId || x.FriendId == this.userId).Take(5);
            return this.PartialView(friendLists);
        }

        /// <summary>
        /// The status post.
        /// </summary>
        /// <param name="post">
        /// The post.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        [HttpPost]
        public ActionResult StatusPost(string post)
        {
            // Saves the posted text as a new status owned by the current user and returns to
            // Index, where it appears first because statuses are sorted by CreatedDate descending.
            RepositoryBaseMongo repositoryBaseStatus = new RepositoryBaseMongo("Status");
            List<Status> statuses = repositoryBaseStatus.GetAll<Status>().ToList();
            int maxId = 0;
            if (statuses.Any())
            {
                maxId = statuses.Max(x => x.StatusId);
            }

            // With statuses holding ids 1, 2 and 7, the max 7 is what NextId receives; the result
            // becomes StatusId.
            maxId = repositoryBaseStatus.NextId(maxId);
            Status status = new Status
                {
                    CreatedDate = DateTime.UtcNow,
                    StatusId = maxId,
                    StatusText = post,
                    UserId = this.userId
                };
            repositoryBaseStatus.InsertOrUpdate(status);
            return this.RedirectToAction("Index");
        }

        /// <summary>
        /// The friend invite.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult FriendInvite()
        {
            // Same candidate list as Search but with no name filter, rendered with the Search
            // view.
            RepositoryBaseMongo repositoryBaseMongoUser = new RepositoryBaseMongo("Users");
            RepositoryBaseMongo repositoryBaseFriendList = new RepositoryBaseMongo("FriendList");
            var users = repositoryBaseMongoUser.GetAll<Users>().ToList().Where(x => x.UserId != this.userId);
            var friendLists = repositoryBaseFriendList.GetAll<FriendList>().Where(x => x.MyId == this.userId || x.FriendId == this.userId).ToList();

            if (friendLists.Any())
            {
                var frendId = friendLists.Select(x => x.FriendId).ToList();
                var myId = friendLists.Select(x => x.MyId).ToList();

                // Users linked to the current user on either side are removed, leaving only people
                // who can still be invited.
                users = users.Where(x => !frendId.Contains(x.UserId) && !myId.Contains(x.UserId));
            }

            return this.View("Search", users);
        }

        /// <summary>
        /// The friend list all.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult FriendListAll()
        {
            RepositoryBaseMongo friendList = new RepositoryBaseMongo("FriendList");
            // Unlike FriendList, no Take limit is applied, so every link naming this user is
            // passed to the view.
            var friendLists = friendList.GetAll<FriendList>().Where(x => x.MyId == this.userId || x.FriendId == this.userId);
            return this.View(friendLists);
        }

        /// <summary>
        /// The user profile edit.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult UserProfileEdit()
        {
            // Builds the profile edit page from the current user's Users record, optional
            // UserDetails record and friend list.
            RepositoryBaseMongo repositoryBaseMongoUser = new RepositoryBaseMongo("Users");
            RepositoryBaseMongo repositoryBaseUserDetails = new RepositoryBaseMongo("UserDetails");

            RepositoryBaseMongo friendList = new RepositoryBaseMongo("FriendList");

            // Either lookup may return null when no record exists; the view receives null then.
            var users = repositoryBaseMongoUser.GetAll<Users>().FirstOrDefault(x => x.UserId == this.userId);
            var userDetails = repositoryBaseUserDetails.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == this.userId);
            UserProfileViewModel profileViewModel = new UserProfileViewModel();
            profileViewModel.Users = users;
            profileViewModel.UserDetails = userDetails;
            // Friend ids from UtilityService.GetFriendList are joined to Users by UserId; the
            // inner join drops ids with no matching user and builds the full name as first name, a
            // space, and last name.
            profileViewModel.UserFriendList =
                UtilityService.GetFriendList().Join(repositoryBaseMongoUser.GetAll<Users>().ToList(), n => n, u => u.UserId, (n, u) => new User_Friend { UserId = u.UserId, FullName = u.FirstName + " " + u.LastName, ImageUrl = u.ImageUrl }).ToList();

            return this.View(profileViewModel);
        }

        /// <summary>
        /// The user friend profile.
        /// </summary>
        /// <param name="friendId">
        /// The friend id.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult UserFriendProfile(int friendId)
        {
            // Same page data as UserProfileEdit but for the user whose id is given rather than the
            // current user.
            RepositoryBaseMongo repositoryBaseMongoUser = new RepositoryBaseMongo("Users");
            RepositoryBaseMongo repositoryBaseUserDetails = new RepositoryBaseMongo("UserDetails");

            RepositoryBaseMongo friendList = new RepositoryBaseMongo("FriendList");

            var users = repositoryBaseMongoUser.GetAll<Users>().FirstOrDefault(x => x.UserId == friendId);
            var userDetails = repositoryBaseUserDetails.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == friendId);
            UserProfileViewModel profileViewModel = new UserProfileViewModel();
            profileViewModel.Users = users;
            profileViewModel.UserDetails = userDetails;
            // GetFriendList is called with friendId so the friend's own friend list is shown.
            profileViewModel.UserFriendList =
                UtilityService.GetFriendList(friendId).Join(repositoryBaseMongoUser.GetAll<Users>().ToList(), n => n, u => u.UserId, (n, u) => new User_Friend { UserId = u.UserId, FullName = u.FirstName + " " + u.LastName, ImageUrl = u.ImageUrl }).ToList();

            return this.View(profileViewModel);
        }

        /// <summary>
        /// The user profile contact.
        /// </summary>
        /// <param name="viewModel">
        /// The view model.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        [HttpPost]
        public ActionResult UserProfileContact(UserProfileViewModel viewModel)
        {
            // Saves the contact fields (mobile, country, city, religion) to the current user's
            // UserDetails, creating the record when there is none.
            RepositoryBaseMongo repositoryBaseUserDetails = new RepositoryBaseMongo("UserDetails");
            var usersDeatil = repositoryBaseUserDetails.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == this.userId);
            // With an existing record only these four fields are overwritten; other UserDetails
            // fields keep their values.
            if (usersDeatil != null)
            {
                usersDeatil.MobileNo = viewModel.UserDetails.MobileNo;
                usersDeatil.Country = viewModel.UserDetails.Country;
                usersDeatil.City = viewModel.UserDetails.City;
                usersDeatil.Religion = viewModel.UserDetails.Religion;
                repositoryBaseUserDetails.InsertOrUpdate(usersDeatil);
            }
            else
            {
                // A new record gets the next UserDetailsId from the collection's maximum and is
                // tied to the current user.
                usersDeatil = new UserDetails();
                List<UserDetails> userDetailsLastUniqueId = repositoryBaseUserDetails.GetAll<UserDetails>().ToList();
                int maxId = 0;
                if (userDetailsLastUniqueId.Any())
                {
                    maxId = userDetailsLastUniqueId.Max(x => x.UserDetailsId);
                }
            
                maxId = repositoryBaseUserDetails.NextId(maxId);
                usersDeatil.MobileNo = viewModel.UserDetails.MobileNo;
                usersDeatil.Country = viewModel.UserDetails.Country;
                usersDeatil.City = viewModel.UserDetails.City;
                usersDeatil.Religion = viewModel.UserDetails.Religion;
                usersDeatil.UserId = this.userId;
                usersDeatil.UserDetailsId = maxId;
                repositoryBaseUserDetails.InsertOrUpdate(usersDeatil);
            }

            // Returns to the edit page, which reloads the saved details.
            return this.RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// The user profile about us.
        /// </summary>
        /// <param name="viewModel">
        /// The view model.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        [HttpPost]
        public ActionResult UserProfileAboutUs(UserProfileViewModel viewModel)
        {
            // Updates only the AboutYout field of the current user's details, creating the record
            // if needed, in the same way as UserProfileContact.
            RepositoryBaseMongo repositoryBaseUserDetails = new RepositoryBaseMongo("UserDetails");
            var usersDeatil = repositoryBaseUserDetails.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == this.userId);
            if (usersDeatil != null)
            {
                usersDeatil.AboutYout = viewModel.UserDetails.AboutYout;
                repositoryBaseUserDetails.InsertOrUpdate(usersDeatil);
            }
            else
            {
                // The new record holds just AboutYout plus its ids; the contact and quotation
                // fields stay unset until their own forms are posted.
                usersDeatil = new UserDetails();
                List<UserDetails> userDetailsLastUniqueId = repositoryBaseUserDetails.GetAll<UserDetails>().ToList();
                int maxId = 0;
                if (userDetailsLastUniqueId.Any())
                {
                    maxId = userDetailsLastUniqueId.Max(x => x.UserDetailsId);
                }

                maxId = repositoryBaseUserDetails.NextId(maxId);
                usersDeatil.AboutYout = viewModel.UserDetails.AboutYout;
                usersDeatil.UserId = this.userId;
                usersDeatil.UserDetailsId = maxId;
                repositoryBaseUserDetails.InsertOrUpdate(usersDeatil);
            }

            return this.RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// The user profile fav.
        /// </summary>
        /// <param name="viewModel">
        /// The view model.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        [HttpPost]
        public ActionResult UserProfileFav(UserProfileViewModel viewModel)
        {
            // Updates only FavQuotation of the current user's details, following the same
            // create-or-update pattern as the two actions above.
            RepositoryBaseMongo repositoryBaseUserDetails = new RepositoryBaseMongo("UserDetails");
            var usersDeatil = repositoryBaseUserDetails.GetAll<UserDetails>().FirstOrDefault(x => x.UserId == this.userId);
            if (usersDeatil != null)
            {
                usersDeatil.FavQuotation = viewModel.UserDetails.FavQuotation;
                repositoryBaseUserDetails.InsertOrUpdate(usersDeatil);
            }
            else
            {
                // Other detail fields of a newly created record stay unset.
                usersDeatil = new UserDetails();
                List<UserDetails> userDetailsLastUniqueId = repositoryBaseUserDetails.GetAll<UserDetails>().ToList();
                int maxId = 0;
                if (userDetailsLastUniqueId.Any())
                {
                    maxId = userDetailsLastUniqueId.Max(x => x.UserDetailsId);
                }

                maxId = repositoryBaseUserDetails.NextId(maxId);
                usersDeatil.FavQuotation = viewModel.UserDetails.FavQuotation;
                usersDeatil.UserId = this.userId;
                usersDeatil.UserDetailsId = maxId;
                repositoryBaseUserDetails.InsertOrUpdate(usersDeatil);
            }

            return this.RedirectToAction("UserProfileEdit");
        }

        /// <summary>
        /// The user profile edit.
        /// </summary>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        [HttpPost]
        public ActionResult UserProfileEdit(UserProfileViewModel model)
        {
            // Saves the posted first and last name and, if a suitable image is uploaded, replaces
            // the profile picture.
            RepositoryBaseMongo repositoryBaseMongoUser = new RepositoryBaseMongo("Users");
            var users = repositoryBaseMongoUser.GetAll<Users>().FirstOrDefault(x => x.UserId == this.userId);
            users.FirstName = model.Users.FirstName;
            users.LastName = model.Users.LastName;
            // The first uploaded file in the request is taken as the profile picture.
            HttpPostedFileBase file = this.Request.Files[0];

            // The extension is lowercased so ".JPG" and ".jpg" are both accepted.
            string extension = file == null ? null : Path.GetExtension(file.FileName).ToLower();
            // The picture is changed only for a non-empty .jpg, .jpeg or .png file; otherwise only
            // the names are saved and ImageUrl keeps its old value.
            if (file != null && file.ContentLength > 0 && (extension == ".jpg" || extension == ".jpeg" || extension == ".png"))
            {
                // The file name is the user id plus extension, so user 12 uploading "me.PNG" gets
                // "12.png", and a later upload with the same extension overwrites it.
                users.ImageUrl = this.userId + extension;
                // The file goes into the same folder that the chat picture URLs in Index point to.
                var path = Path.Combine(this.Server.MapPath("~/Content/UserProfile/User/"), users.ImageUrl);
                file.SaveAs(path);
            }

            repositoryBaseMongoUser.InsertOrUpdate(users);
            return this.RedirectToAction("Index");
        }

        /// <summary>
        /// The stream data.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        [HttpPost]
        public ActionResult StreamData(string url)
        {
            // Builds a preview of a linked page and returns it as JSON, both rendered through the
            // "_partialStreamData" partial and as separate fields.
            string sharethis = "share this";
            string title = "";                    
            // A null url returns an empty content result instead of JSON.
            if (url == null)
            {
                return this.Content(null);
            }
            var bodyHtml = url;
            if (!bodyHtml.Contains("http://") && !bodyHtml.Contains("https://"))
            {
                bodyHtml = "http://" + bodyHtml;
            }

            var regex = new Regex(@"(([a-zA-Z][0-9a-zA-Z+\-\.]*:)?/{0,2}[0-9a-zA-Z;/?:@&=+$\.\-_!~*'()%]+)?(#[0-9a-zA-Z;/?:@&=+$\.\-_!~*'()%]+)?");
            if (!regex.IsMatch(bodyHtml))
            {
                return this.Content(null);
            }

            Uri linkUri;
            // Only absolute http or https addresses that UtilityService.IsPublicWebAddress accepts
            // are fetched; anything else returns empty content.
            if (!Uri.TryCreate(bodyHtml, UriKind.Absolute, out linkUri)
                || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps)
                || !UtilityService.IsPublicWebAddress(bodyHtml))
            {
                return this.Content(null);
            }
            FeedSourceDetail feedSourceDetail = new FeedSourceDetail();
            HtmlWeb hw = new HtmlWeb();
            StringBuilder bodyText = new StringBuilder();
            try
            {
                // HtmlWeb downloads and parses the page; any failure in loading or parsing falls
                // into the catch block below.
                HtmlDocument document = hw.Load(bodyHtml);
                if (document.DocumentNode != null)
                {
                    // Only the first title element and the first paragraph of the page are used.
                    HtmlNode titleNode = document.DocumentNode.SelectSingleNode("//title");
                    HtmlNode summaryNode = document.DocumentNode.SelectSingleNode("//p");
                    // Without a title element no preview fields are filled, so the JSON body and
                    // title stay null.
                    if (titleNode != null)
                    {
                        // The link target is HTML-encoded so the URL cannot break out of the
                        // attribute.
                        bodyText.Append("<a href='" + HttpUtility.HtmlEncode(bodyHtml) + "' target='blank'>");
                        // Titles longer than 100 characters are cut to their first 100; the text
                        // is de-entitized and then HTML-encoded so entities are decoded once and
                        // not shown raw.
                        if (titleNode.InnerText.Count() > 100)
                        {
                            title = titleNode.InnerText.Substring(0, 100);
                            bodyText.Append(HttpUtility.HtmlEncode(HtmlEntity.DeEntitize(title)) + "</a>");
                        }
                        else
                        {
                            title = titleNode.InnerText;
                            bodyText.Append(HttpUtility.HtmlEncode(HtmlEntity.DeEntitize(title)) + "</a>");
                        }

                        if (summaryNode != null)
                        {
                            // A first paragraph longer than 200 characters is cut to 200 and
                            // followed by "..."; shorter ones are used whole.
                            if (summaryNode.InnerText.Count() > 200)
                            {
                                bodyText.Append("<p>" + HttpUtility.HtmlEncode(HtmlEntity.DeEntitize(summaryNode.InnerText.Substring(0, 200))));
                                bodyText.Append("...</p>");
                            }
                            else
                            {
                                bodyText.Append("<p>" + HttpUtility.HtmlEncode(HtmlEntity.DeEntitize(summaryNode.InnerText)) + "</p>");
                            }
                        }

                        // Body holds the link and summary markup; Title holds the plain title, cut
                        // to 100 characters but not encoded.
                        feedSourceDetail.Body = bodyText.ToString();
                        feedSourceDetail.Title = title;
                        var index = url.IndexOf("?v=");
                        if (index != -1)
                        {
                            var image = url.Substring(url.IndexOf("?v=") + 3);
                            var indexEnd = image.IndexOf("?");
                            image = image.Substring(0, indexEnd == -1 ? image.Length : indexEnd);
                            feedSourceDetail.ImageUrl = "https://img.youtube.com/vi/" + image + "/default.jpg";
                            // The embed address replaces "watch?v=" with "embed/", turning
                            // ".../watch?v=abc12" into ".../embed/abc12".
                            feedSourceDetail.Embed = url.Replace("watch?v=", "embed/");
                        }
                        
                        ViewBag.Body = bodyText.ToString();
                    }
                }
                else
                {
                    // With no document node, a link to "#" showing the encoded URL is built in
                    // bodyText.
                    bodyText.Append("<a href='#'>");
                    bodyText.Append(HttpUtility.HtmlEncode(bodyHtml) + "</a>");
                }
            }
            catch (Exception)
            {
                // On any exception the same "#" link is built in bodyText, and the action
                // continues to render whatever was filled before the failure.
                bodyText.Append("<a href='#'>");
                bodyText.Append(HttpUtility.HtmlEncode(bodyHtml) + "</a>");
            }

            // The title is put in ViewBag only for URLs longer than 50 characters; the URL itself
            // always is.
            if (bodyHtml.Length > 50)
            {
                ViewBag.Url = bodyHtml;
                ViewBag.Title = title;
            }
            else
            {
                ViewBag.Url = bodyHtml;
            }

            // The partial is rendered with feedSourceDetail as its model and the ViewBag values
            // set above.
            var contentSend = this.RenderPartialViewToString("_partialStreamData", feedSourceDetail);
            // The JSON carries the rendered HTML plus the raw fields, so the caller can use
            // either; share is always "share this".
            return this.Json(new
            {
                result = contentSend,
                body = feedSourceDetail.Body,
                title = feedSourceDetail.Title,
                imageUrl = feedSourceDetail.ImageUrl,
                share = sharethis,
                videourl = feedSourceDetail.Embed
            });
        }

        /// <summary>
        /// The render partial view to String.
        /// </summary>
        /// <param name="viewName">
        /// The view name.
        /// </param>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string RenderPartialViewToString(string viewName, object model)
        {
            // Renders a view to a string; an empty or null view name falls back to the current
            // action's name from route data.
            if (string.IsNullOrEmpty(viewName))
            {
                viewName = this.ControllerContext.RouteData.GetRequiredString("action");
            }

            // The model is set on the controller's ViewData, which the new ViewContext shares, so
            // the view sees it along with ViewBag values.
            this.ViewData.Model = model;

            using (var sw = new StringWriter())
            {
                // The partial view is looked up through the registered view engines with this
                // controller's context.
                ViewEngineResult viewResult = ViewEngines.Engines.FindPartialView(this.ControllerContext, viewName);
                var viewContext = new ViewContext(this.ControllerContext, viewResult.View, this.ViewData, this.TempData, sw);
                viewResult.View.Render(viewContext, sw);

                // The writer's buffer holds the complete rendered output once Render returns.
                return sw.GetStringBuilder().ToString();
            }
        }

        /// <summary>
        /// The feed.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult Feed()
        {
            // Shows feed posts from the categories the current user picked in AccountSetting.
            RepositoryBaseMongo repositoryBaseMongoFeed = new RepositoryBaseMongo("FeedPost");
            IEnumerable<FeedPost> feedPosts = new List<FeedPost>();

            RepositoryBaseMongo repositoryBaseFeedMapping = new RepositoryBaseMongo("FeedandUserMapping");
            // Category ids come from the user's FeedandUserMapping records.
            List<int> category =
                repositoryBaseFeedMapping.GetAll<FeedandUserMapping>()
                    .Where(x => x.UserID == this.userId)
                    .Select(x => x.CategoryId)
                    .ToList();
            // A user with no chosen categories is sent to AccountSetting to choose some instead of
            // seeing an empty feed.
            if (category.Any())
            {
                feedPosts =
                    repositoryBaseMongoFeed.GetAll<FeedPost>().Where(x => category.Contains(x.CategoryId)).ToList();

                return this.View(feedPosts);
            }

            return this.RedirectToAction("AccountSetting");
        }

        /// <summary>
        /// The friend post.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult FriendPost()
        {
            // Same chat-cookie check as Index: a cookie for a chat user the hub no longer knows is
            // removed and the action runs again.
            ChatUser chatUser = ChatHelper.GetChatUserFromCookie(this.Request);
            if (chatUser != null)
            {
                // Someone else has an active cookie on this computer
                // Removed the cookie
                if (!ChatHub.IsUserRegistered(chatUser))
                {
                    ChatHelper.RemoveCookie(this.Response);
                    return this.RedirectToAction("FriendPost");
                }
            }

            RepositoryBaseMongo repositoryBaseMongoStatus = new RepositoryBaseMongo("Status");
            // All non-deleted statuses, newest first, as in Index.
            var statuses = repositoryBaseMongoStatus.GetAll<Status>().Where(x => !x.IsDeleted).OrderByDescending(x => x.CreatedDate);
            var profileIndexViewModel = new ProfileIndexViewModel();
            profileIndexViewModel.Statuses = statuses;
            profileIndexViewModel.ChatModel = null;
            profileIndexViewModel.PostType = "1";
            // The chat user is built before the check so its picture URL can feed the view model
            // even when no registration happens; unlike Index, the login name is used as the
            // display name.
            var user = new ChatUser
                {
                    Name = WebSecurity.CurrentUserName,
                    Email = WebSecurity.CurrentUserName,
                    ProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName),
                    Id = new Random().Next(100000),
                    Status = ChatUser.StatusType.Available,
                    RoomId = "chatjs-room"
                };

            // Registration, room setup and a new cookie happen only when the login email is not
            // yet known to the hub.
            if (!ChatHub.IsEmailInChatUser(WebSecurity.CurrentUserName))
            {
                ChatHub.RegisterNewUser(user);
                ChatServer.SetupRoomIfNonexisting("chatjs-room");
                ChatServer.Rooms["chatjs-room"].RegisterNewUser(user);

                ChatHelper.CreateNewUserCookie(this.Response, user);
            }

            profileIndexViewModel.ChatModel = new ChatViewModel()
            {
                IsUserAuthenticated = true,
                UserId = this.userId,
                UserName = WebSecurity.CurrentUserName,
                UserProfilePictureUrl = user.ProfilePictureUrl
            };

            // PostType ends as "2", replacing the "1" set earlier, which is what distinguishes
            // this page's model from Index's.
            profileIndexViewModel.PostType = "2";
            return this.View(profileIndexViewModel);
        }

        /// <summary>
        /// The my url.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult MyUrl()
        {
            RepositoryBaseMongo repositoryBaseMongoFeed = new RepositoryBaseMongo("FeedPost");
            // Only active posts by the current user with PostType "submit" are listed.
            var statusPosts = repositoryBaseMongoFeed.GetAll<FeedPost>().Where(x => x.IsActive && x.PostByUserId == this.userId && x.PostType == "submit");
            return this.View(statusPosts);
        }

        /// <summary>
        /// The my stories.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult MyStories()
        {
            RepositoryBaseMongo repositoryBaseMongoFeed = new RepositoryBaseMongo("FeedPost");
            // Same query as MyUrl but for PostType "submitUrl", shown with the MyUrl view.
            var statusPosts = repositoryBaseMongoFeed.GetAll<FeedPost>().Where(x => x.IsActive && x.PostByUserId == this.userId && x.PostType == "submitUrl");
            return this.View("MyUrl", statusPosts);
        }

        /// <summary>
        /// The account setting.
        /// </summary>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        public ActionResult AccountSetting()
        {
            RepositoryBaseMongo repositoryBaseCategory = new RepositoryBaseMongo("Category");
            // Loads every category for the selection list and marks the ones the current user
            // already chose.
            List<Category> categories = repositoryBaseCategory.GetAll<Category>().ToList();

            ////data to viewbag
            List<string> selectedCategoryId = new List<string>();

            RepositoryBaseMongo repositoryBaseFeedMapping = new RepositoryBaseMongo("FeedandUserMapping");
            var feedMappings = repositoryBaseFeedMapping.GetAll<FeedandUserMapping>().ToList();
            if (feedMappings.Any())
            {
                // Category ids are turned into strings so they can be compared with the
                // SelectList's values.
                selectedCategoryId = feedMappings.Where(x => x.UserID == this.userId).Select(x => x.CategoryId.ToString()).ToList();
            }

            this.ViewBag.Selected = selectedCategoryId;
            // The list shows ShortDescription and posts back CategoryId; the chosen ids are passed
            // both as the SelectList's selected values and in ViewBag.Selected.
            this.ViewBag.CategoryList = new SelectList(categories, "CategoryId", "ShortDescription", selectedCategoryId);
            return this.View();
        }

        /// <summary>
        /// The account setting.
        /// </summary>
        /// <param name="category">
        /// The category.
        /// </param>
        /// <returns>
        /// The <see cref="ActionResult"/>.
        /// </returns>
        [HttpPost]
        public ActionResult AccountSetting(List<int> category)
        {
            // Replaces the current user's category choices with the posted list and redisplays the
            // setting page.
            RepositoryBaseMongo repositoryBaseCategory = new RepositoryBaseMongo("Category");
            List<Category> categories = repositoryBaseCategory.GetAll<Category>().ToList();

            RepositoryBaseMongo repositoryBaseFeedMapping = new RepositoryBaseMongo("FeedandUserMapping");
            // All existing mappings for this user are deleted first, so the saved set is exactly
            // what was posted.
            foreach (var mapping in repositoryBaseFeedMapping.GetAll<FeedandUserMapping>().Where(x => x.UserID == this.userId).ToList())
            {
                repositoryBaseFeedMapping.Delete(mapping);
            }

            // A null or empty post leaves the user with no categories, which makes Feed redirect
            // back here.
            if (category != null && category.Any())
            {
                foreach (var i in category)
                {
                    FeedandUserMapping feedandUserMapping = new FeedandUserMapping();
                    feedandUserMapping.UserID = this.userId;
                    feedandUserMapping.CategoryId = i;
                    // One mapping is inserted per posted id, so a duplicate id in the post gives a
                    // duplicate mapping.
                    repositoryBaseFeedMapping.InsertOrUpdate(feedandUserMapping);
                }
            }

            ////data to viewbag
            List<string> selectedCategoryId = new List<string>();

            // The mappings are read again after the writes so the page shows what was actually
            // stored.
            var feedMappings = repositoryBaseFeedMapping.GetAll<FeedandUserMapping>().ToList();
            if (feedMappings.Any())
            {
                selectedCategoryId = feedMappings.Where(x => x.UserID == this.userId).Select(x => x.CategoryId.ToString()).ToList();
            }

            this.ViewBag.Selected = selectedCategoryId;
            // Here the selection reaches the view only through ViewBag.Selected, since no selected
            // values are given to the SelectList.
            this.ViewBag.CategoryList = new SelectList(categories, "CategoryId", "ShortDescription");

            return this.View();
        }
    }
}
