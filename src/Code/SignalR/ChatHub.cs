using System.Collections.Generic;
using System.Linq;
using ChatJs.Net;

namespace MVCMongo.Code.SignalR
{
    /// <summary>
    /// The chat users known since the application started, kept in memory.
    /// </summary>
    public class ChatHub
    {
        private static readonly List<ChatUser> users = new List<ChatUser>();

        public static void RegisterNewUser(ChatUser user)
        {
            lock (users)
            {
                users.Add(user);
            }
        }

        /// <summary>
        /// Whether a user with the id of the given one has registered.
        /// </summary>
        public static bool IsUserRegistered(ChatUser user)
        {
            lock (users)
            {
                return users.Any(u => u.Id == user.Id);
            }
        }

        public static bool IsEmailInChatUser(string email)
        {
            lock (users)
            {
                return users.Any(u => u.Email == email);
            }
        }
    }
}
