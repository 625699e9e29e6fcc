// Stand-in for Microsoft.Web.WebPages.OAuth, which no registry serves here. Sign-in services are
// not rebuilt: this only records which external providers the start registered.
using System.Collections.Generic;

namespace Microsoft.Web.WebPages.OAuth
{
    public static class OAuthWebSecurity
    {
        private static readonly List<string> registeredClients = new List<string>();

        public static void RegisterFacebookClient(string appId, string appSecret)
        {
            registeredClients.Add("facebook");
        }

        public static void RegisterGoogleClient()
        {
            registeredClients.Add("google");
        }
    }
}
