/*
 * Checks registration, sign-in, sign-out and the sign-in redirect through the Browser helper. The
 * first test registers a user and follows that session through logging off, a wrong password, a
 * blank name and a correct sign-in. The second checks which pages send a visitor to sign in.
 */
using Xunit;

namespace MVCMongo.Tests
{
    [Collection("site")]
    public class AccountTests
    {
        [Fact]
        public void ANewUserRegistersSignsInAndSeesTheirNameWhileAWrongPasswordIsRefused()
        {
            var browser = new Browser();
            browser.Register("ann", "Ann", "Lee");
            Assert.Contains("Ann Lee", browser.Get("/"));
            Assert.Contains("Ann Lee", browser.Get("/Profile/Index"));
            // The first argument of Submit is the page holding the form and the second is the
            // form's action. Any further arguments are field name/value pairs.
            browser.Submit("/", "/Account/LogOff");
            Assert.DoesNotContain("Ann Lee", browser.Get("/"));

            Assert.Contains("The user name or password provided is incorrect.", browser.Submit("/Account/Login", "/Account/Login", "UserName", "ann", "Password", "wrong"));
            // A blank user name is refused with the required-field message even though a password
            // is given.
            Assert.Contains("The User name field is required.", browser.Submit("/Account/Login", "/Account/Login", "UserName", "", "Password", "secret"));
            browser.Submit("/Account/Login", "/Account/Login", "UserName", "ann", "Password", "secret");
            Assert.Contains("Ann Lee", browser.Get("/"));
        }

        [Fact]
        public void AVisitorIsSentToSignInForThePagesThatNeedAUser()
        {
            var browser = new Browser();
            browser.Get("/Submit");
            // The comparison ignores case because the escaped slash in ReturnUrl may be written as
            // %2f or %2F.
            Assert.StartsWith("/Account/Login?ReturnUrl=%2fSubmit", browser.Path, System.StringComparison.OrdinalIgnoreCase);
            browser.Get("/Album/Album");
            // The album list is open to visitors, so no redirect happens.
            Assert.Equal("/Album/Album", browser.Path);
        }
    }
}
