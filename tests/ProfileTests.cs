/*
 * Drives the running site through several Browser visitors, one per registered user, and checks
 * the HTML or JSON each page returns. Befriend is the shared step. It finds the receiver through
 * the sender's search page, sends the request, and then replays the answer link from the
 * receiver's own profile. Friendship checks therefore depend on search listing the receiver and on
 * the profile showing a pending notification. Every class here joins the site collection and
 * shares one running site and its data, so each test registers users under names of its own.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests
{
    [Collection("site")]
    public class ProfileTests
    {
        /// <summary>
        /// The sender asks the receiver, found by first name, and the receiver accepts or declines,
        /// after a stranger, if given, has tried to answer in the receiver's place.
        /// Gives the receiver's user id.
        /// </summary>
        public static int Befriend(Browser sender, Browser receiver, string receiverFirstName, string type = "c", Browser stranger = null)
        {
            // The receiver's id is read from the first FriendRequest link in the sender's search
            // results, so the first name must bring up the receiver ahead of any other user.
            int receiverId = int.Parse(Regex.Match(sender.Get("/Profile/Search?search=" + receiverFirstName), "/Profile/FriendRequest/(\\d+)").Groups[1].Value);
            sender.Get("/Profile/FriendRequest/" + receiverId);
            // The receiver's profile carries the pending request as a link with an HTML-encoded
            // ampersand. The type suffix picks which variant is followed: this file uses c where a
            // friendship should result and n where none should.
            string requestLink = Regex.Match(receiver.Get("/Profile/Index"), "/Profile/NotificationOff\\?friendRId=\\d+&amp;type=" + type).Value;
            if (stranger != null)
            {
                // The link is decoded to a plain ampersand before use. The stranger follows it
                // first, with its own cookies, so the checks can show that only the receiver's
                // answer counts.
                stranger.Get(requestLink.Replace("&amp;", "&"));
            }
            receiver.Get(requestLink.Replace("&amp;", "&"));
            return receiverId;
        }

        [Fact]
        public void TwoUsersFindEachOtherAndBecomeFriendsWhileADeclinedRequestMakesNone()
        {
            var dave = new Browser();
            var erin = new Browser();
            var finn = new Browser();
            dave.Register("dave", "Dave", "Miller");
            erin.Register("erin", "Erin", "Moss");
            finn.Register("finn", "Finn", "Ng");
            erin.Get("/Profile/Index");

            // Before any request, a registered user who is not yet a friend appears on another
            // user's invite page.
            Assert.Contains("Erin Moss", dave.Get("/Profile/FriendInvite"));
            // The request from finn is declined. Dave then accepts the request from erin after
            // finn has followed the same accept link, and the checks below expect finn to be a
            // friend of neither.
            Befriend(finn, dave, "Dave", "n");
            Befriend(erin, dave, "Dave", "c", finn);
            // This user has empty first and last names and is used by the open search below, which
            // lists such a user as the user name in parentheses.
            new Browser().Register("nell", "", "");

            Assert.Contains("Erin Moss", dave.Get("/Profile/FriendListAll"));
            Assert.DoesNotContain("Finn Ng", dave.Get("/Profile/FriendListAll"));
            Assert.Contains("Dave Miller", erin.Get("/Profile/FriendListAll"));
            // Searching for a friend's name no longer lists that friend, while a non-friend still
            // finds the user by first name.
            Assert.DoesNotContain("Dave", erin.Get("/Profile/Search?search=dav"));
            Assert.DoesNotContain("Erin Moss", finn.Get("/Profile/FriendListAll"));
            Assert.Contains("Erin Moss", finn.Get("/Profile/Search?search=erin"));
            Assert.Contains("(nell)", finn.Get("/Profile/Search"));
            string profile = dave.Get("/Profile/Index");
            // With erin as the only friend, the online list holds her name after an image tag. Her
            // avatar path ends at the bare user folder, as no picture was uploaded in this test.
            Assert.Matches("Friends online</h3>\\s*<ul>\\s*<li><img[^>]*/> Erin Moss</li>", profile);
            Assert.Matches("UserFriendProfile\\?friendId=\\d+\"><img src=\"/Content/UserProfile/User/\" alt=\"Erin Moss\"", profile);
            // Both requests to dave have been answered, so no notification link is left on his
            // profile.
            Assert.DoesNotContain("NotificationOff", profile);
        }

        [Fact]
        public void StatusesShowNewestFirstAndAStaleChatCookieIsReplaced()
        {
            var gail = new Browser();
            gail.Register("gail", "Gail", "Stone");
            // A chatjs cookie with a fixed preset value is set before the first profile visit.
            gail.SetCookie("chatjs", "%7b%22Id%22%3a123456%7d");
            gail.Get("/Profile/Index");
            // The visit ends at /Profile after redirects. The cookie then holds a new value
            // containing the first name, and a further page leaves it unchanged.
            Assert.Equal("/Profile", gail.Path);
            string chat = gail.CookieValue("chatjs");
            Assert.Contains("Gail", chat);
            gail.Get("/Profile/FriendPost");
            Assert.Equal(chat, gail.CookieValue("chatjs"));

            gail.Post("/Profile/StatusPost", "post", "First status");
            // The StatusPost reply lists statuses newest first: the second status is matched
            // before the first, each after the author's full name.
            Assert.Matches("Gail Stone</b>[^<]*: Second status</p>\\s*<p class=\"status\"><b>Gail Stone</b>[^<]*: First status", gail.Post("/Profile/StatusPost", "post", "Second status"));
            // The status also shows on the page at the user-name path.
            Assert.Contains("Second status", gail.Get("/gail"));
        }

        [Fact]
        public void TheProfileEditorSavesNamesPictureAndDetails()
        {
            var hugo = new Browser();
            hugo.Register("hugo", "Hugo", "Bell");
            var ivo = new Browser();
            ivo.Register("ivo", "Ivo", "Bell");
            // Both users upload a file with the same name, so the differing picture paths below
            // show that stored names do not come from the upload name alone.
            hugo.PostFile("/Profile/UserProfileEdit", "picture", "photo.jpg", "Users.FirstName", "Hugh", "Users.LastName", "Bell");
            ivo.PostFile("/Profile/UserProfileEdit", "picture", "photo.jpg", "Users.FirstName", "Ivo", "Users.LastName", "Bell");
            Assert.Contains("Hugh Bell", hugo.Get("/Profile/Index"));
            // The picture path is read from the editor page and then fetched directly to check
            // that the file is served.
            string picture = Regex.Match(hugo.Get("/Profile/UserProfileEdit"), "/Content/UserProfile/User/[^\"]+").Value;
            Assert.NotEqual(picture, Regex.Match(ivo.Get("/Profile/UserProfileEdit"), "/Content/UserProfile/User/[^\"]+").Value);
            hugo.Get(picture);
            Assert.Equal(200, (int)hugo.Response.StatusCode);

            // The contact form is posted twice, and the editor later shows 556, so a later post
            // replaces the earlier details.
            hugo.Post("/Profile/UserProfileContact", "UserDetails.MobileNo", "555", "UserDetails.Country", "Chile", "UserDetails.City", "Arica", "UserDetails.Religion", "none");
            hugo.Post("/Profile/UserProfileContact", "UserDetails.MobileNo", "556", "UserDetails.Country", "Chile", "UserDetails.City", "Arica", "UserDetails.Religion", "none");
            hugo.Post("/Profile/UserProfileAboutUs", "UserDetails.AboutYout", "Sailor");
            // Each editor form saves its own fields without clearing the others. The page after
            // the last post still shows contact, about and quotation together with the picture.
            string editor = hugo.Post("/Profile/UserProfileFav", "UserDetails.FavQuotation", "Onward");
            Assert.Contains("Mobile: 556, country: Chile, city: Arica", editor);
            Assert.Contains("About: Sailor", editor);
            Assert.Contains("Favourite quotation: Onward", editor);
            Assert.Contains("src=\"" + picture + "\"", editor);
        }

        [Fact]
        public void TheLinkPreviewReadsThePageAndTheVideo()
        {
            var ines = new Browser();
            ines.Register("ines", "Ines", "Link");
            using (var site = new PageServer("<html><head><title>Tide tables</title></head><body><p>High water at noon.</p></body></html>"))
            {
                // StreamData is given a page address with a v query value. The JSON reply carries
                // the page title, an escaped anchor back to the address, the page text, and a
                // thumbnail and an embed address both built from that value (abc12 here).
                string preview = ines.Post("/Profile/StreamData", "url", site.Address + "watch?v=abc12");
                Assert.Contains("\"title\":\"Tide tables\"", preview);
                Assert.Contains("\"body\":\"\\u003ca href=\\u0027" + site.Address + "watch?v=abc12\\u0027", preview);
                Assert.Contains("High water at noon.", preview);
                Assert.Contains("\"imageUrl\":\"https://img.youtube.com/vi/abc12/default.jpg\"", preview);
                Assert.Contains("\"videourl\":\"" + site.Address + "embed/abc12\"", preview);
                // The same server reached under the name localhost gets an empty reply. So does a
                // javascript: address, even though its text contains the allowed host.
                Assert.Equal("", ines.Post("/Profile/StreamData", "url", site.Address.Replace("127.0.0.1", "localhost")));
            }
            Assert.Equal("", ines.Post("/Profile/StreamData", "url", "javascript:alert('http://127.0.0.1')"));
        }

        [Fact]
        public void FollowedCategoriesChooseTheFeed()
        {
            var jade = new Browser();
            jade.Register("jade", "Jade", "Follow");
            FeedTests.SubmitStory(jade, "Chess final", 5);
            // With no followed category, the feed redirects to the account settings page.
            jade.Get("/Profile/Feed");
            Assert.Equal("/Profile/AccountSetting", jade.Path);

            // Posting category 5 marks it checked, and the submitted story then appears on the
            // feed. Posting only category 1 afterwards leaves 5 unchecked, so each post replaces
            // the whole followed set.
            Assert.Matches("value=\"5\" checked", jade.Post("/Profile/AccountSetting", "category", "5"));
            Assert.Contains("Chess final", jade.Get("/Profile/Feed"));
            Assert.DoesNotMatch("value=\"5\" checked", jade.Post("/Profile/AccountSetting", "category", "1"));
        }

        [Fact]
        public void ContactImportLinksComeFromTheirSettings()
        {
            var kurt = new Browser();
            kurt.Register("kurt", "Kurt", "Mail");
            // The invite page points its import control at /Contact/YahooAPI. That action and
            // GetHotmailContacts return authorization addresses whose redirect part is
            // URL-encoded.
            Assert.Contains("data-source=\"/Contact/YahooAPI\"", kurt.Get("/Profile/FriendInvite"));
            Assert.StartsWith("https://api.login.yahoo.com/oauth2/request_auth?client_id=&redirect_uri=http%3A%2F%2F127.0.0.1%3A8080%2FProfile%2FFriendInvite", kurt.Get("/Contact/YahooAPI"));
            Assert.StartsWith("https://consent.live.com/Delegation.aspx?ps=Contacts.View&ru=http%3A%2F%2F127.0.0.1", kurt.Get("/Contact/GetHotmailContacts"));
        }
    }
}
