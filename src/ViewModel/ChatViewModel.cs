namespace MVCMongo.ViewModel
{
    /// <summary>
    /// The signed-in user as the chat shows them.
    /// </summary>
    public class ChatViewModel
    {
        public bool IsUserAuthenticated { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserProfilePictureUrl { get; set; }
    }
}
