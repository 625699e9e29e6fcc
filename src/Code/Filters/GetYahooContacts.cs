using System;
using System.Configuration;

namespace MVCMongo.Filters
{
    /// <summary>
    /// Starts a Yahoo contact import: the authorization link for the application's consumer key.
    /// </summary>
    public class GetYahooContacts
    {
        private const string AuthorizeUrl = "https://api.login.yahoo.com/oauth2/request_auth";

        /// <summary>
        /// The link that asks the user to let this site read their contacts, coming back to returnUrl.
        /// </summary>
        public string authorization(string returnUrl)
        {
            string consumerKey = ConfigurationManager.AppSettings["YahooConsumerKey"];
            return AuthorizeUrl + "?client_id=" + Uri.EscapeDataString(consumerKey ?? "") + "&redirect_uri=" + Uri.EscapeDataString(returnUrl ?? "") + "&response_type=code";
        }
    }
}
