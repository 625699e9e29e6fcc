/*
 * Builds authorization links for importing contacts. One action returns the Yahoo authorization
 * result for the configured ReturnUrl, and the other returns a Windows Live consent URL for the
 * Contacts.View offer.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Mvc;
using System.Web.Services;
using MVCMongo.Filters;
using WindowsLive;

namespace MVCMongo.Controllers
{
    public class ContactController : Controller
    {
        private const string Offers = "Contacts.View";
        private const string AuthCookie = "delauthtoken";
        /// <summary>
        /// The static instance is shared by all requests, and each controller's ConsentUrl field is
        /// computed from it.
        /// </summary>
        private static WindowsLiveLogin wll = new WindowsLiveLogin(true);
        protected WindowsLiveLogin.ConsentToken Token;
        protected String ConsentUrl = wll.GetConsentUrl(Offers);

        [WebMethod]
        public string YahooAPI()
        {

            var getcontacts = new GetYahooContacts();

            string returnurl = ConfigurationManager.AppSettings["ReturnUrl"];
            return getcontacts.authorization(returnurl);
        }
        public string GetHotmailContacts()
        {
            return wll.GetConsentUrl(Offers);
        }
    }
}
