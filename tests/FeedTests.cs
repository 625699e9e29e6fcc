/*
 * Covers stories submitted through the Submit form. SubmitStory is shared with other test classes
 * and returns the new FeedPostId. The first test reads feed lists from the FeedsComment API and
 * checks like and unlike counts for signed-in and signed-out sessions. The second stores comments
 * through the API and the comment page, then a reply. The third checks a story's page and the
 * lists by tag and by source.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests
{
    [Collection("site")]
    public class FeedTests
    {
        /// <summary>
        /// Submits a story through the Submit form and gives its FeedPostId.
        /// </summary>
        public static int SubmitStory(Browser browser, string title, int categoryId, string url = "http://127.0.0.1/story")
        {
            // The form also sends a description built from the title and the tag "science".
            string page = browser.Post("/Submit/SubmitUrlPost", "Url", url, "Title", title, "Description", title + " in short", "CategoryId", categoryId.ToString(), "Tag", "science");
            // SubmitTests.FeedId reads the id out of the page that the submit answers with.
            return int.Parse(SubmitTests.FeedId(page));
        }

        [Fact]
        public void FeedListsFillFromTheApiAndLikesRaiseAndLowerTheCount()
        {
            var browser = new Browser();
            browser.Register("fiona", "Fiona", "Feed");
            int rover = SubmitStory(browser, "Rover lands on Mars", 3);
            int markets = SubmitStory(browser, "Markets rise", 4);

            // feedtype 1 with CategoryId 0 lists both stories, across categories 3 and 4.
            string latest = browser.Get("/api/FeedsComment?feedtype=1&CategoryId=0");
            Assert.Contains("Rover lands on Mars", latest);
            Assert.Contains("Markets rise", latest);
            // feedtype 5 limits the list to one category. With CategoryId 4, "Markets rise"
            // appears and the category 3 story does not.
            string business = browser.Get("/api/FeedsComment?feedtype=5&CategoryId=4");
            Assert.Contains("Markets rise", business);
            Assert.DoesNotContain("Rover", business);
            // The category page fills its list from script by calling loadFeeds with feed type 5
            // and its category id. The Hot page uses feed type 3 alone.
            Assert.Contains("loadFeeds(5, 4)", browser.Get("/b/4/Business"));
            Assert.Contains("loadFeeds(3)", browser.Get("/Home/Hot"));

            // A signed-in like raises the count from 0 to 1 and turns the button to "Unlike". The
            // unlike two lines down returns the count to 0 and the button to "Like".
            Assert.Contains("\"count\":\"1 people liked this.\",\"status\":\"Unlike\"", browser.Get("/Home/FeedLike?feedId=" + rover));
            Assert.Contains("\"IsLiked\":\"Unlike\"", browser.Get("/api/FeedsComment?feedtype=5&CategoryId=3"));
            Assert.Contains("\"count\":\"0 people liked this.\",\"status\":\"Like\"", browser.Get("/Home/FeedUnlike?feedId=" + rover));
            // A signed-out like is refused with message "false". A signed-out unlike still answers
            // with status "Like".
            Assert.Contains("\"message\":\"false\"", new Browser().Get("/Home/FeedLike?feedId=" + markets));
            Assert.Contains("\"status\":\"Like\"", new Browser().Get("/Home/FeedUnlike?feedId=" + markets));
        }

        [Fact]
        public void CommentsAndRepliesAreStoredAndShown()
        {
            var browser = new Browser();
            browser.Register("gus", "Gus", "Comment");
            int feed = SubmitStory(browser, "Comet seen", 3);

            // Posting a comment to the API answers 201 Created. The comment is shown under the
            // commenter's full name.
            browser.Post("/api/FeedsComment", "FeedId", feed.ToString(), "Description", "Bright one");
            Assert.Equal(201, (int)browser.Response.StatusCode);
            Assert.Contains("\"CommentedBy\":\"Gus Comment\"", browser.Get("/api/FeedsComment?feedtype=5&CategoryId=3"));

            // The comment form redirects to the story's comment page. The count is 2 because it
            // includes the comment posted through the API.
            string page = browser.Post("/Home/WriteComment", "FeedId", feed.ToString(), "Name", "Gus", "Description", "Saw it too");
            Assert.Equal("/Home/FeedComment/" + feed, browser.Path);
            Assert.Contains("Comment ( 2 )", page);
            // The comment id is taken from the Reply link that follows the comment's text.
            int commentId = int.Parse(Regex.Match(page, "Saw it too\\s*<a href=\"/Home/ReplyComment\\?commentId=(\\d+)").Groups[1].Value);
            Assert.Contains("name=\"ReplyCommentId\" type=\"hidden\" value=\"" + commentId + "\"", browser.Get("/Home/ReplyComment?commentId=" + commentId + "&feedId=" + feed));
            page = browser.Post("/Home/ReplyComment", "FeedId", feed.ToString(), "ReplyCommentId", commentId.ToString(), "Name", "Gus", "Description", "Me again");
            // The reply is shown right after the comment's Reply link, as a paragraph of class
            // "reply" with the name given.
            Assert.Matches("Saw it too\\s*<a[^>]*>Reply</a></p>\\s*<p class=\"reply\"><b>Gus</b>[^<]*: Me again", page);
        }

        [Fact]
        public void APostsPageAndTheListsByTagAndSourceShowIt()
        {
            var browser = new Browser();
            browser.Register("hal", "Hal", "Pages");
            int first = SubmitStory(browser, "Volcano wakes", 1, "http://127.0.0.1/volcano");
            int second = SubmitStory(browser, "Glacier melts", 1);

            string page = browser.Get("/Feed/" + first + "/Volcano-wakes");
            // Category 1 is shown as World, and the tag shown is "world", although the form sent
            // the tag "science".
            Assert.Contains("Category: World", page);
            Assert.Contains("tag: world", page);
            Assert.Contains("submitted by hal", page);
            Assert.Contains("0 people liked this.", page);
            Assert.Contains("facebook.com/sharer.php", page);
            Assert.Contains("Glacier melts", page);
            // The feed page carries the URL the story was submitted with.
            Assert.Contains("http://127.0.0.1/volcano", browser.Get("/Home/Feed/" + first));

            Assert.Contains("Volcano wakes", browser.Get("/AllFeeds"));
            // The tag list shows "world" with a count that starts with a nonzero digit.
            Assert.Matches("/btag/1/world\">world</a> \\([1-9]", browser.Get("/btag"));
            Assert.Contains("Glacier melts", browser.Get("/btag/1/world"));
            // The source Readers is listed with a count of 0.
            Assert.Contains("/bsource/1/Readers\">Readers</a> (0)", browser.Get("/sources"));
            Assert.Contains("<h2>Readers</h2>", browser.Get("/bsource/1/Readers"));
            Assert.Contains("Your app description page.", browser.Get("/Home/About"));
            Assert.Contains("Your contact page.", browser.Get("/Home/Contact"));
        }
    }
}
