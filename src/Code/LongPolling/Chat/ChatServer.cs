using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ChatJs.Net;

namespace MVCMongo.Code.LongPolling.Chat
{
    /// <summary>
    /// The chat rooms, by id, kept in memory.
    /// </summary>
    public static class ChatServer
    {
        public static readonly ConcurrentDictionary<string, ChatRoom> Rooms = new ConcurrentDictionary<string, ChatRoom>();

        public static void SetupRoomIfNonexisting(string roomId)
        {
            Rooms.GetOrAdd(roomId, id => new ChatRoom());
        }
    }

    /// <summary>
    /// The users in one room; a user registered again replaces the entry with the same email.
    /// </summary>
    public class ChatRoom
    {
        private readonly List<ChatUser> users = new List<ChatUser>();

        public List<ChatUser> Users
        {
            get
            {
                lock (this.users)
                {
                    return this.users.ToList();
                }
            }
        }

        public void RegisterNewUser(ChatUser user)
        {
            lock (this.users)
            {
                this.users.RemoveAll(u => u.Email == user.Email);
                this.users.Add(user);
            }
        }
    }
}
