// Stand-in for the Windows Live delegated-authentication helper, which no registry serves here. It
// builds the consent link from the application settings wll_appid and wll_returnurl; the sign-in
// service itself is not rebuilt.
using System;
using System.Configuration;

namespace WindowsLive
{
    public class WindowsLiveLogin
    {
        private const string ConsentUrl = "https://consent.live.com/Delegation.aspx";
        private readonly string appId;
        private readonly string returnUrl;

        public WindowsLiveLogin(bool loadAppSettings)
        {
            if (loadAppSettings)
            {
                this.appId = ConfigurationManager.AppSettings["wll_appid"];
                this.returnUrl = ConfigurationManager.AppSettings["wll_returnurl"];
            }
        }

        /// <summary>
        /// The link where the user grants the given offers to this application.
        /// </summary>
        public string GetConsentUrl(string offers)
        {
            return ConsentUrl + "?ps=" + Uri.EscapeDataString(offers) + "&ru=" + Uri.EscapeDataString(this.returnUrl ?? "") + "&app=" + Uri.EscapeDataString(this.appId ?? "");
        }

        public class ConsentToken
        {
        }
    }
}
