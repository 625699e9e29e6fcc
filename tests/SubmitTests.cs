using Xunit;

namespace MVCMongo.Tests
{
    [Collection("site")]
    public class SubmitTests
    {
        private const string Page = "<html><head><title>Ocean floor mapped</title><meta name=\"description\" content=\"A new map &amp; more\"></head>" +
            "<body><img src=\"/images/relative.jpg\"><img src=\"{0}images/floor.jpg\"></body></html>";

        [Fact]
        public void AStoryIsFetchedStoredWithItsImageAndListed()
        {
            var browser = new Browser();
            browser.Register("ida", "Ida", "Submit");
            using (var site = new PageServer(Page.Replace("{0}", "http://127.0.0.1:" + PageServer.NextPort + "/")))
            {
                string form = browser.Get("/Submit/GetUrlDetail?url=" + site.Address);
                Assert.Contains("value=\"Ocean floor mapped\"", form);
                Assert.Contains("A new map &amp; more", form);
                Assert.Contains("value=\"" + site.Address + "images/floor.jpg\"", form);
                Assert.Contains("<option value=\"2\">Technology</option>", form);

                string stored = browser.Post("/Submit/SubmitUrlPost", "Url", site.Address, "Title", "Ocean floor mapped", "Description", "A new map", "ImageURl", site.Address + "images/floor.jpg", "CategoryId", "3", "Tag", "science");
                Assert.Contains("/Content/FeedImages/Ocean-floor-mapped.jpg", stored);
            }
            browser.Get("/Content/FeedImages/Ocean-floor-mapped.jpg");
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
                Assert.Contains("Needed only Valid HostName", browser.Get("/Submit/GetSubmitUrlDetail?url=" + site.Address + "a/b"));
                Assert.Contains("value=\"Reef atlas mapped\"", browser.Get("/Submit/GetSubmitUrlDetail?url=" + site.Address));
                Assert.Contains("Reef atlas mapped", browser.Post("/Submit/GetSubmitUrlPost", "Url", site.Address, "Title", "Reef atlas mapped", "Description", "Atlas", "Tag", "science"));
                Assert.Contains("Already Exist", browser.Get("/Submit/GetSubmitUrlDetail?url=" + site.Address));
            }
            Assert.Contains("Reef atlas mapped", browser.Get("/Profile/MyStories"));
        }
    }
}
