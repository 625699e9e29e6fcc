// Stand-in for the ChatJs.Net package, which no registry serves here: the chat user that the
// project's chat registry and cookie carry.
namespace ChatJs.Net
{
    public class ChatUser
    {
        public enum StatusType
        {
            Online,
            Available
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string ProfilePictureUrl { get; set; }
        public string RoomId { get; set; }
        public StatusType Status { get; set; }
    }
}
