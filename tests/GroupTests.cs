/*
 * Follows one group through its whole life, with two signed-in sessions that are made friends
 * first. The creator makes the group with the friend as a member. The friend tries to edit and
 * delete it, which has no effect. Both then post on the wall, and the friend comments. The friend
 * leaves, is added back, and the creator finally deletes the group.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests
{
    [Collection("site")]
    public class GroupTests
    {
        [Fact]
        public void AGroupIsCreatedEditedPostedToLeftAndDeleted()
        {
            var gina = new Browser();
            var hank = new Browser();
            gina.Register("gina", "Gina", "Rowe");
            hank.Register("hank", "Hank", "Vale");
            // ProfileTests.Befriend links the two sessions and returns the second user's id. The
            // group form then lists that user as a choice.
            int hankId = ProfileTests.Befriend(gina, hank, "Hank");

            Assert.Matches("value=\"" + hankId + "\"\\s*/> Hank Vale", gina.Get("/Group/CreateGroup"));
            gina.Post("/Group/CreateGroup", "GroupName", "Hikers", "Type", "open", "member", hankId.ToString());
            string groups = gina.Get("/Group/Index");
            // The member count includes the creator, so one chosen member gives 2.
            Assert.Contains("(2 members)", groups);
            int groupId = int.Parse(Regex.Match(groups, "/Group/Group\\?groupId=(\\d+)\">Hikers").Groups[1].Value);

            gina.Post("/Group/EditGroup", "GroupId", groupId.ToString(), "GroupName", "Hill walkers", "Type", "close", "member", hankId.ToString());
            // Hank's edit and his delete request come from a member who is not the admin. The
            // assertions below show the group still has Gina's name and type.
            hank.Post("/Group/EditGroup", "GroupId", groupId.ToString(), "GroupName", "Hank's club", "Type", "open");
            hank.Get("/Group/GroupDelete/" + groupId);
            string page = gina.Get("/Group/Group?groupId=" + groupId);
            Assert.Contains("Hill walkers <small>(close)</small>", page);
            Assert.Contains("Gina Rowe (admin)", page);
            Assert.Contains("<li>Hank Vale </li>", page);
            Assert.Contains("/Group/GroupDelete/" + groupId, page);
            // Only the admin's page offers the delete link.
            Assert.DoesNotContain("GroupDelete", hank.Get("/Group/Group?groupId=" + groupId));

            // Source "p" sends a plain wall post. The JSON answer echoes the message and the
            // author's full name.
            string answer = gina.PostJson("/api/GroupWallPost", "{\"Post\":{\"GroupId\":" + groupId + ",\"Message\":\"Trail at nine\"},\"Source\":\"p\"}");
            Assert.Equal(201, (int)gina.Response.StatusCode);
            Assert.Contains("\"post\":\"Trail at nine\"", answer);
            Assert.Contains("\"fullname\":\"Gina Rowe\"", answer);
            // PageServer serves the image and embed addresses on a local address for the shared
            // post with Source "s". It is disposed right after the post.
            using (var site = new PageServer("image"))
            {
                answer = gina.PostJson("/api/GroupWallPost", "{\"Post\":{\"GroupId\":" + groupId + ",\"Message\":\"Look\"},\"Source\":\"s\"," +
                    "\"FeedSourceDetail\":{\"Title\":\"Peak view\",\"Body\":\"b\",\"ImageUrl\":\"" + site.Address + "peak.jpg\",\"Embed\":\"" + site.Address + "embed/x\"}}");
            }
            int postId = int.Parse(Regex.Match(answer, "\"postId\":(\\d+)").Groups[1].Value);
            // The shared image is saved as {postId}-{title with spaces turned into hyphens}.jpg,
            // and it can be fetched.
            gina.Get("/Content/UserProfile/PostShareImage/" + postId + "-Peak-view.jpg");
            Assert.Equal(200, (int)gina.Response.StatusCode);

            answer = hank.Post("/api/Comment", "PostId", postId.ToString(), "Message", "Nice");
            Assert.Equal(201, (int)hank.Response.StatusCode);
            // A created comment answers 201 with a Location header. CommentedByAvatar carries the
            // commenter's full name.
            Assert.NotNull(hank.Response.Headers.Location);
            Assert.Contains("\"CommentedByAvatar\":\"Hank Vale\"", answer);

            // The cookie is URL-encoded JSON holding only an Id of 123456. With it set, the group
            // page still answers 200.
            hank.SetCookie("chatjs", "%7b%22Id%22%3a123456%7d");
            hank.Get("/Group/Group?groupId=" + groupId);
            Assert.Equal(200, (int)hank.Response.StatusCode);
            hank.Get("/Group/RemoveGroup?groupId=" + groupId);
            // Leaving a second time, when no longer a member, still ends on /Profile.
            hank.Get("/Group/RemoveGroup?groupId=" + groupId);
            Assert.Equal("/Profile", hank.Path);
            Assert.Contains("(1 members)", gina.Get("/Group/Index"));
            // Once Hank has left, he appears again among the friends offered for adding.
            Assert.Contains("<option value=\"" + hankId + "\">Hank Vale</option>", gina.Get("/Group/Group?groupId=" + groupId));
            Assert.Contains("<li>Hank Vale </li>", gina.Post("/Group/AddGroupMember", "GroupId", groupId.ToString(), "member", hankId.ToString()));

            gina.Get("/Group/GroupDelete/" + groupId);
            // Deleting as admin redirects to /Profile, and the group drops out of the list.
            Assert.Equal("/Profile", gina.Path);
            Assert.DoesNotContain("Hill walkers", gina.Get("/Group/Index"));
        }
    }
}
