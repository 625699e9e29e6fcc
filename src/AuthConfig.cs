/*
 * Registers external login providers with OAuthWebSecurity so users can sign in through a Facebook
 * or Google account.
 */
using Microsoft.Web.WebPages.OAuth;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Security;

namespace MVCMongo
{
    public static class AuthConfig
    {
        public static void RegisterAuth()
        {

            OAuthWebSecurity.RegisterFacebookClient(
                  appId: "YOUR_FACEBOOK_APP_ID",
                  appSecret: "YOUR_FACEBOOK_APP_SECRET");

            // The Google client takes no app id or secret, unlike the Facebook client.
            OAuthWebSecurity.RegisterGoogleClient();
        }
    }
}
