using System;
using System.Web;
using System.Web.Script.Serialization;
using ChatJs.Net;

namespace MVCMongo.Code
{
    /// <summary>
    /// Carries the chat user of this browser in a cookie.
    /// </summary>
    public static class ChatHelper
    {
        private const string CookieName = "chatjs";

        /// <summary>
        /// The chat user of the request's cookie, or null when there is none or it can't be read.
        /// </summary>
        public static ChatUser GetChatUserFromCookie(HttpRequestBase request)
        {
            HttpCookie cookie = request.Cookies[CookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
            {
                return null;
            }
            try
            {
                return new JavaScriptSerializer().Deserialize<ChatUser>(HttpUtility.UrlDecode(cookie.Value));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static void CreateNewUserCookie(HttpResponseBase response, ChatUser user)
        {
            var cookie = new HttpCookie(CookieName, HttpUtility.UrlEncode(new JavaScriptSerializer().Serialize(user)));
            cookie.Expires = DateTime.UtcNow.AddDays(30);
            response.Cookies.Add(cookie);
        }

        public static void RemoveCookie(HttpResponseBase response)
        {
            response.Cookies.Add(new HttpCookie(CookieName, "") { Expires = DateTime.UtcNow.AddDays(-1) });
        }
    }
}
