/*
 * Drives the album and company pages through Browser sessions. Upload sends a file to the
 * temporary upload action and returns the stored name taken from the JSON answer. The album test
 * builds albums from those temporary files. It then checks that another session cannot delete or
 * rename them, while the owner can. The company test adds a company and then a second one under
 * it.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests
{
    [Collection("site")]
    public class AlbumAndCompanyTests
    {
        private static string Upload(Browser browser)
        {
            string answer = browser.PostFile("/Album/UploadImages", "attachments", "photo.jpg");
            // When the pattern does not match, Groups[1].Value is an empty string rather than
            // null.
            string fileName = Regex.Match(answer, "\"filenameExt\":\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains("\"view\":\"\\u003cimg src=\\\"/Content/AlbumImageTemp/" + fileName, answer);
            return fileName;
        }

        [Fact]
        public void AlbumsAreMadeWithAndWithoutPhotosAndAPhotoIsDeleted()
        {
            var ivy = new Browser();
            ivy.Register("ivy", "Ivy", "Snap");
            string first = Upload(ivy);
            string second = Upload(ivy);
            string dropped = Upload(ivy);
            // A temporary image is removed by name, and the answer is the JSON string "true".
            Assert.Equal("\"true\"", ivy.Get("/Album/DeleteImageTemp?image=" + dropped));
            Assert.Contains(".png", ivy.PostFile("/Album/UploadImages", "attachments", "photo.png"));
            // A text file is refused: the answer carries an empty filenameExt instead of an error
            // status.
            Assert.Contains("\"filenameExt\":\"\"", ivy.PostFile("/Album/UploadImages", "attachments", "notes.txt"));

            // The picture field repeats, with an empty first value. "Beach" gets two uploads, and
            // "Empty" gets only the empty value, so it has no photos.
            string albums = ivy.Post("/Album/AlbumAdd", "Name", "Beach", "picture", "", "picture", first, "picture", second);
            ivy.Post("/Album/AlbumAdd", "Name", "Empty", "picture", "");
            // After the post, the browser ends on the album list with status 200.
            Assert.Equal("200 /Album/Album", (int)ivy.Response.StatusCode + " " + ivy.Path);
            int albumId = int.Parse(Regex.Match(albums, "/Album/AlbumDetails/(\\d+)\">Beach").Groups[1].Value);
            // Saved photos move from the temporary folder into Albums/{albumId}/{file name}.
            Assert.Contains("/Content/UserProfile/UserUploadedPic/Albums/" + albumId + "/" + second, albums);
            Assert.Contains(">Empty</a>", ivy.Get("/Album/Album"));

            string editor = ivy.Get("/Album/AlbumEdit/" + albumId);
            // Takes the first photoId on the edit page. This page lists one photoId link per
            // photo.
            string photoId = Regex.Match(editor, "photoId=(\\d+)").Groups[1].Value;
            // This session never signed in. Its delete and rename requests must leave the album
            // unchanged, as the next two assertions check.
            var stranger = new Browser();
            stranger.Get("/Album/PhotoDelete?photoId=" + photoId + "&con=AlbumEdit");
            stranger.Post("/Album/AlbumEdit", "AlbumId", albumId.ToString(), "Name", "Taken", "picture", "");
            Assert.Contains(">Beach</a>", ivy.Get("/Album/Album"));
            Assert.Equal(2, Regex.Matches(ivy.Get("/Album/AlbumEdit/" + albumId), "photoId=").Count);
            // The owner's delete answers with the edit page, which now lists a single photo.
            editor = ivy.Get("/Album/PhotoDelete?photoId=" + photoId + "&con=AlbumEdit");
            Assert.Single(Regex.Matches(editor, "photoId="));
            ivy.Post("/Album/AlbumEdit", "AlbumId", albumId.ToString(), "Name", "Sea", "picture", "");
            Assert.Equal("200 /Album/Album", (int)ivy.Response.StatusCode + " " + ivy.Path);
            string details = ivy.Get("/Album/AlbumDetails/" + albumId);
            Assert.Contains("<h2>Sea</h2>", details);
            // Exactly one .jpg remains under the album's folder after the delete.
            Assert.Single(Regex.Matches(details, "UserUploadedPic/Albums/" + albumId + "/[^\"]+\\.jpg"));
            // The renamed album does not appear on the list for a new, signed-out session.
            Assert.DoesNotContain("Sea", new Browser().Get("/Album/Album"));
        }

        [Fact]
        public void ACompanyIsAddedUnderAnother()
        {
            var browser = new Browser();
            // The parent choice offers "None" with value 0 for a company at the top level.
            Assert.Contains("value=\"0\">None</option>", browser.Get("/Company/CompanyAdd"));
            browser.Post("/Company/CompanyAdd", "CompanyName", "Acme", "ProductServiceCategoryId", "0");
            string acmeId = Regex.Match(browser.Get("/Company/CompanyAdd"), "<option value=\"(\\d+)\">Acme</option>").Groups[1].Value;
            string list = browser.Post("/Company/CompanyAdd", "CompanyName", "Acme Labs", "ProductServiceCategoryId", acmeId);
            Assert.Equal("/Company/Company", browser.Path);
            // A company with no parent is listed with a trailing space and no "(under …)" part.
            Assert.Contains("<li>Acme </li>", list);
            Assert.Contains("<li>Acme Labs (under Acme)</li>", list);
            // A parent id that is not a number re-shows the form with the typed name kept.
            Assert.Contains("value=\"Acme Works\"", browser.Post("/Company/CompanyAdd", "CompanyName", "Acme Works", "ProductServiceCategoryId", "x"));
        }
    }
}
