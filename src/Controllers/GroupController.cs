/*
 * Serves group pages for the signed-in user, reading and writing records in the Group, GroupMember
 * and FriendList collections through a new RepositoryBaseMongo created for each collection in each
 * action. The group page also registers the current user with the chat hub, a chat room and a chat
 * cookie, then passes chat details to the view with the group. Creating and editing a group write
 * the Group record first and then write GroupMember rows that reference its numeric GroupId.
 * Editing and deleting a group call UtilityService.IsGroupAdmin before they change any data.
 */
using ChatJs.Net;
using DataMongo;
using MVCMongo.Code;
using MVCMongo.Code.LongPolling.Chat;
using MVCMongo.Code.SignalR;
using MVCMongo.Entities;
using MVCMongo.Services;
using MVCMongo.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using WebMatrix.WebData;
namespace MVCMongo.Controllers
{
    /// <summary>
    /// Every action requires a signed-in user, and the userId field below depends on that.
    /// </summary>
    [Authorize]
    public class GroupController : Controller
    {
        /// <summary>
        /// This is set when the controller instance is created, before any action runs; the
        /// membership and friendship filters in the actions compare against it.
        /// </summary>
        int userId = WebSecurity.GetUserId(WebSecurity.CurrentUserName);
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Group(int groupId)
        {
            RepositoryBaseMongo repostiory = new RepositoryBaseMongo("Group");
            RepositoryBaseMongo memberRepostiory = new RepositoryBaseMongo("GroupMember");
            // This query is deferred, so the Contains filter below enumerates it once for each
            // friend id.
            var memberList = memberRepostiory.GetAll<GroupMember>().Where(x => x.GroupId == groupId).Select(x => x.MemberID);
            Group group = repostiory.GetAll<Group>().Where(x => x.GroupId == groupId).FirstOrDefault();
            List<int> list = UtilityService.GetFriendList();
            // These are the friends who are not yet members. For example, friends [3, 5, 8] with
            // members [5] give [3, 8].
            List<int> newList = list.Where(x => !memberList.Contains(x)).ToList();
            ViewBag.FriendList = newList;
            var chatUserModel = ChatHelper.GetChatUserFromCookie(Request);
            if (chatUserModel != null)
            {
                // A cookie for a user the hub no longer knows is stale. It is removed and the same
                // page is requested again without it.
                if (!ChatHub.IsUserRegistered(chatUserModel))
                {
                    ChatHelper.RemoveCookie(Response);
                    return RedirectToAction("Group", new { groupId });
                }
            }
            ProfileIndexViewModel model = new ProfileIndexViewModel();
            model.Group = group;
            model.ChatModel = null;
            model.PostType = "1";
            // Id is a random value from 0 to 99999. The object is registered only if the email
            // check below fails, but its picture URL is always passed to the view.
            ChatUser user = new ChatUser()
            {
                Name = WebSecurity.CurrentUserName,
                Email = WebSecurity.CurrentUserName,
                ProfilePictureUrl = "/content/UserProfile/User/" + UtilityService.GetUserImageByUserName(WebSecurity.CurrentUserName),
                Id = new Random().Next(100000),
                Status = ChatUser.StatusType.Online,
                RoomId = "chatjs-room",
            };

            // The order matters. The user is added to the hub, then the room is created if needed
            // before Rooms[user.RoomId] is indexed, then the cookie is written so the next request
            // can find this user.
            if (!ChatHub.IsEmailInChatUser(WebSecurity.CurrentUserName))
            {
                ChatHub.RegisterNewUser(user);
                ChatServer.SetupRoomIfNonexisting(user.RoomId);
                ChatServer.Rooms[user.RoomId].RegisterNewUser(user);
                ChatHelper.CreateNewUserCookie(Response, user);
            }
            model.ChatModel = new ChatViewModel()
            {
                IsUserAuthenticated = true,
                UserId = userId,
                UserName = WebSecurity.CurrentUserName,
                UserProfilePictureUrl = user.ProfilePictureUrl
            };
            return View(model);
        }

        public ActionResult MemberList(int groupId)
        {
            RepositoryBaseMongo memberRepostiory = new RepositoryBaseMongo("GroupMember");
            // This returns every membership row of the group, including the admin's.
            List<GroupMember> memberList = memberRepostiory.GetAll<GroupMember>().Where(x => x.GroupId == groupId).ToList();
            return PartialView(memberList);
        }

        public ActionResult CreateGroup()
        {
            RepositoryBaseMongo repostiory = new RepositoryBaseMongo("FriendList");
            // A friendship row can hold the current user on either side, so both MyId and FriendId
            // are matched.
            List<FriendList> list = repostiory.GetAll<FriendList>().Where(x => x.MyId == userId || x.FriendId == userId).ToList();
            Group group = new Group();
            group.Type = "close";
            // This takes the other party of each row. For example, if the user is 9, a row with
            // MyId 4 and FriendId 9 yields 4.
            ViewBag.FriendList = new SelectList(list.Select(x => x.MyId == userId ? x.FriendId : x.MyId));
            return View(group);
        }

        [HttpPost]
        public ActionResult CreateGroup(Group group, List<int> member)
        {
            if (ModelState.IsValid)
            {
                RepositoryBaseMongo repostiory = new RepositoryBaseMongo("Group");
                var newgroupId = 0;
                // The new id is built from the largest existing GroupId, or 0 when there are no
                // groups, and passed to NextId.
                List<Group> Grouplist = repostiory.GetAll<Group>().ToList();
                if (Grouplist.Any())
                {
                    newgroupId = Grouplist.Max(x => x.GroupId);
                }
                newgroupId = repostiory.NextId(newgroupId);
                group.GroupId = newgroupId;
                repostiory.InsertOrUpdate<Group>(group);

                RepositoryBaseMongo memberRepostiory = new RepositoryBaseMongo("GroupMember");
                // The creator's row is written with IsAdmin set to true, while the member rows
                // added below never set IsAdmin.
                GroupMember gm = new GroupMember();
                gm.GroupId = newgroupId;
                gm.IsAdmin = true;
                gm.MemberID = userId;
                gm.JoinDate = DateTime.UtcNow;
                memberRepostiory.InsertOrUpdate<GroupMember>(gm);

                if (member != null && member.Any())
                {
                    GroupMember grm;
                    foreach (var m in member)
                    {
                        grm = new GroupMember();
                        grm.MemberID = m;
                        grm.JoinDate = DateTime.UtcNow;
                        grm.GroupId = newgroupId;
                        memberRepostiory.InsertOrUpdate<GroupMember>(grm);
                    }
                }

                return RedirectToAction("Index", "Profile");

            }
            // When validation fails, the form is rebuilt by the GET action, which starts from a
            // new default Group rather than the posted one.
            return CreateGroup();

        }
        public ActionResult EditGroup(int id)
        {
            RepositoryBaseMongo repostiory = new RepositoryBaseMongo("FriendList");
            RepositoryBaseMongo grouprepostiory = new RepositoryBaseMongo("Group");
            RepositoryBaseMongo memberRepostiory = new RepositoryBaseMongo("GroupMember");
            List<FriendList> list = repostiory.GetAll<FriendList>().Where(x => x.MyId == userId || x.FriendId == userId).ToList();
            Group group = grouprepostiory.GetAll<Group>().Where(x => x.GroupId == id).FirstOrDefault();
            // These are the current member ids as strings, and they include the current user's id.
            ViewBag.Selected = memberRepostiory.GetAll<GroupMember>().Where(x => x.GroupId == id).Select(x => x.MemberID.ToString()).ToList();
            ViewBag.FriendList = new SelectList(list.Select(x => x.MyId == userId ? x.FriendId : x.MyId));
            return View(group);

        }

        [HttpPost]
        public ActionResult AddGroupMember(int GroupId, int? member)
        {
            // If no member id is posted, nothing is written and the action returns null.
            if (member.HasValue)
            {
                RepositoryBaseMongo memberRepostiory = new RepositoryBaseMongo("GroupMember");
                GroupMember gm = new GroupMember();
                gm.GroupId = GroupId;
                gm.MemberID = Convert.ToInt32(member);
                gm.JoinDate = DateTime.UtcNow;
                memberRepostiory.InsertOrUpdate<GroupMember>(gm);
                return RedirectToAction("Group", new { groupId = GroupId });
            }
            return null;
        }

        public ActionResult RemoveGroup(int groupId)
        {
            RepositoryBaseMongo memberRepostiory = new RepositoryBaseMongo("GroupMember");
            // Leaving a group deletes only the current user's membership row; the Group record and
            // the other members remain.
            var member = memberRepostiory.GetAll<GroupMember>().Where(x => x.GroupId == groupId && x.MemberID == userId).FirstOrDefault();
            if (member != null)
            {
                memberRepostiory.Delete<GroupMember>(member);
            }
            return RedirectToAction("Index", "Profile");
        }

        [HttpPost]
        public ActionResult EditGroup(Group group, List<int> member)
        {
            // The admin check runs before validation, so a non-admin gets 403 Forbidden whatever
            // data is posted.
            if (!UtilityService.IsGroupAdmin(group.GroupId))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            if (ModelState.IsValid)
            {
                RepositoryBaseMongo repostiory = new RepositoryBaseMongo("Group");
                Group g = repostiory.GetAll<Group>().Where(x => x.GroupId == group.GroupId).FirstOrDefault();
                g.Type = group.Type;
                g.GroupName = group.GroupName;
                repostiory.InsertOrUpdate<Group>(g);


                RepositoryBaseMongo memberRepostiory = new RepositoryBaseMongo("GroupMember");
                // Membership is replaced as a whole. Every row except the current user's is
                // deleted, then each posted id is written again with a new JoinDate, so an id
                // missing from member leaves the group.
                var existMember = memberRepostiory.GetAll<GroupMember>().Where(x => x.GroupId == group.GroupId && x.MemberID != userId).ToList();
                if (existMember.Any())
                {
                    foreach (var m in existMember)
                    {
                        memberRepostiory.Delete<GroupMember>(m);
                    }
                }
                if (member != null && member.Any())
                {
                    GroupMember gm;
                    foreach (var m in member)
                    {
                        gm = new GroupMember();
                        gm.MemberID = m;
                        gm.JoinDate = DateTime.UtcNow;
                        gm.GroupId = group.GroupId;
                        memberRepostiory.InsertOrUpdate<GroupMember>(gm);
                    }
                }
                return RedirectToAction("Group", new { groupId = group.GroupId });
            }
            // When validation fails, the edit form is rebuilt from the stored group and its stored
            // members.
            return EditGroup(group.GroupId);
        }

        public ActionResult GroupDelete(int Id)
        {
            if (!UtilityService.IsGroupAdmin(Id))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            RepositoryBaseMongo repostiory = new RepositoryBaseMongo("Group");
            // If no group matches, a new empty Group is used instead, and its _id is what gets
            // passed to Delete.
            List<Group> Grouplist = repostiory.GetAll<Group>().Where(f => f.GroupId == Id).ToList();
            Group group = new Group();
            if (Grouplist.Count > 0)
            {
                group = Grouplist[0];
            }
            // This action deletes only the Group record; it does not touch GroupMember rows.
            repostiory.Delete<Group>(group._id);
            return RedirectToAction("Index", "Profile");
        }

    }
}
