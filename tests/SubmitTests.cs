/*
 * Runs the story submission pages against a PageServer that serves a fixed article page with one
 * relative and one absolute image. The first test follows a story from fetched details through
 * storage, refusal of localhost addresses and concurrent submissions, to its listings. The second
 * covers the site submission form, which accepts only a bare host name, and each host only once.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace MVCMongo.Tests
{
    [Collection("site")]
    public class SubmitTests
    {
        /// <summary>
        /// The {0} slot is filled with an address, so the second image is absolute while the first
        /// stays relative.
        /// </summary>
        private const string Page = "<html><head><title>Ocean floor mapped</title><meta name=\"description\" content=\"A new map &amp; more\"></head>" +
            "<body><img src=\"/images/relative.jpg\"><img src=\"{0}images/floor.jpg\"></body></html>";

        [Fact]
        public async Task AStoryIsFetchedStoredWithItsImageAndListed()
        {
            var browser = new Browser();
            browser.Register("ida", "Ida", "Submit");
            string image;
            // PageServer takes NextPort as its address, so reading it first lets the page name the
            // server that will serve it and its image.
            using (var site = new PageServer(Page.Replace("{0}", "http://127.0.0.1:" + PageServer.NextPort + "/")))
            {
                string form = browser.Get("/Submit/GetUrlDetail?url=" + site.Address);
                Assert.Contains("value=\"Ocean floor mapped\"", form);
                // The description keeps its HTML-encoded ampersand in the form.
                Assert.Contains("A new map &amp; more", form);
                // The absolute image under images is offered, not the relative one.
                Assert.Contains("value=\"" + site.Address + "images/floor.jpg\"", form);
                Assert.Contains("<option value=\"2\">Technology</option>", form);

                string stored = browser.Post("/Submit/SubmitUrlPost", "Url", site.Address, "Title", "Ocean floor mapped", "Description", "A new map", "ImageURl", site.Address + "images/floor.jpg", "CategoryId", "3", "Tag", "science");
                // The stored image name is the feed id, a dash, and the title with spaces turned
                // into dashes; for id 12 that gives 12-Ocean-floor-mapped.jpg.
                image = "/Content/FeedImages/" + FeedId(stored) + "-Ocean-floor-mapped.jpg";
                Assert.Contains(image, stored);

                // The same page under a name of this machine that the site may not fetch.
                string local = site.Address.Replace("127.0.0.1", "localhost");
                Assert.Contains("Needed a public web address", browser.Get("/Submit/GetUrlDetail?url=" + local));
                // The reply to a story whose image address uses localhost holds no stored feed
                // image.
                Assert.DoesNotContain("/Content/FeedImages/", browser.Post("/Submit/SubmitUrlPost", "Url", site.Address, "Title", "Local image", "ImageURl", local + "images/floor.jpg", "CategoryId", "3", "Tag", "science"));

                // Two stories sent at once, each waiting for its image, get ids of their own.
                var other = new Browser();
                other.Register("ira", "Ira", "Twin");
                // Both posts run on thread-pool tasks at the same time, and their feed ids must
                // differ.
                string[] twins = await Task.WhenAll(new[] { browser, other }.Select(b => Task.Run(() => b.Post("/Submit/SubmitUrlPost", "Url", site.Address, "Title", "Twin tides", "ImageURl", site.Address + "images/floor.jpg", "CategoryId", "3", "Tag", "science"))));
                Assert.NotEqual(FeedId(twins[0]), FeedId(twins[1]));
            }
            // The image is fetched after the page server is closed, so it comes from the site's
            // own copy.
            browser.Get(image);
            Assert.Equal(200, (int)browser.Response.StatusCode);
            Assert.Contains("Ocean floor mapped", browser.Get("/"));
            Assert.Contains("Ocean floor mapped", browser.Get("/Profile/MyUrl"));
        }

        [Fact]
        public void ASiteIsTakenOnlyByHostNameAndOnlyOnce()
        {
            var browser = new Browser();
            browser.Register("jon", "Jon", "Site");
            Assert.Contains("data-val-required=\"*\"", browser.Get("/SubmitUrl"));
            Assert.Contains("/Scripts/jquery.validate.unobtrusive.js", browser.Get("/SubmitUrl"));
            using (var site = new PageServer(Page.Replace("{0}", "http://127.0.0.1/").Replace("Ocean floor", "Reef atlas")))
            {
                // An address with a path after the host, or with localhost as its host, is
                // refused; the bare loopback address returns the form with the page title.
                Assert.Contains("Needed only Valid HostName", browser.Get("/Submit/GetSubmitUrlDetail?url=" + site.Address + "a/b"));
                Assert.Contains("Needed only Valid HostName", browser.Get("/Submit/GetSubmitUrlDetail?url=" + site.Address.Replace("127.0.0.1", "localhost")));
                Assert.Contains("value=\"Reef atlas mapped\"", browser.Get("/Submit/GetSubmitUrlDetail?url=" + site.Address));
                Assert.Contains("Reef atlas mapped", browser.Post("/Submit/GetSubmitUrlPost", "Url", site.Address, "Title", "Reef atlas mapped", "Description", "Atlas", "Tag", "science"));
                // Once the site is stored, the same host is refused as already existing.
                Assert.Contains("Already Exist", browser.Get("/Submit/GetSubmitUrlDetail?url=" + site.Address));
            }
            Assert.Contains("Reef atlas mapped", browser.Get("/Profile/MyStories"));
        }

        /// <summary>
        /// The FeedPostId that a page's first feed link names.
        /// </summary>
        public static string FeedId(string page)
        {
            // Takes the digits of the first /Feed/ link whose next path segment is all digits.
            return Regex.Match(page, "href=\"/Feed/(\\d+)/").Groups[1].Value;
        }
    }
}
