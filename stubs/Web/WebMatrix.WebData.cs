// Stand-in for WebMatrix.WebData, which no registry serves here. The accounts live in the
// application's MongoDB (the "MongoDB" connection string): the Users collection holds UserId,
// UserName and the profile values given at registration; the password hashes are kept apart in
// webpages_Membership. Sign-in goes through forms authentication.
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Routing;
using System.Web.Security;
using MongoDB.Bson;
using MongoDB.Driver;

namespace WebMatrix.WebData
{
    public static class WebSecurity
    {
        private static readonly object createLock = new object();

        /// <summary>
        /// The signed-in user's name, or an empty string for a visitor.
        /// </summary>
        public static string CurrentUserName
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null || context.User == null || !context.User.Identity.IsAuthenticated)
                {
                    return string.Empty;
                }
                return context.User.Identity.Name;
            }
        }

        public static int CurrentUserId
        {
            get { return GetUserId(CurrentUserName); }
        }

        /// <summary>
        /// The id of the user with that name, or -1 when there is none.
        /// </summary>
        public static int GetUserId(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return -1;
            }
            BsonDocument user = Collection("Users").Find(new BsonDocument("UserName", userName)).FirstOrDefault();
            return user == null ? -1 : user["UserId"].ToInt32();
        }

        /// <summary>
        /// Creates the profile with the given property values and the password beside it.
        /// </summary>
        public static string CreateUserAndAccount(string userName, string password, object propertyValues = null, bool requireConfirmationToken = false)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new MembershipCreateUserException(MembershipCreateStatus.InvalidPassword);
            }
            lock (createLock)
            {
                if (GetUserId(userName) != -1)
                {
                    throw new MembershipCreateUserException(MembershipCreateStatus.DuplicateUserName);
                }
                IMongoCollection<BsonDocument> users = Collection("Users");
                int userId = users.Find(new BsonDocument()).ToList().Select(u => u["UserId"].ToInt32()).DefaultIfEmpty(0).Max() + 1;
                var user = new BsonDocument { { "UserId", userId }, { "UserName", userName } };
                foreach (var value in new RouteValueDictionary(propertyValues))
                {
                    user[value.Key] = BsonValue.Create(value.Value);
                }
                users.InsertOne(user);
                byte[] salt = new byte[16];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(salt);
                }
                Collection("webpages_Membership").InsertOne(new BsonDocument { { "UserId", userId }, { "Salt", Convert.ToBase64String(salt) }, { "PasswordHash", Hash(password, salt) } });
            }
            return null;
        }

        /// <summary>
        /// Signs the user in when the password is theirs.
        /// </summary>
        public static bool Login(string userName, string password, bool persistCookie = false)
        {
            int userId = GetUserId(userName);
            BsonDocument account = userId == -1 ? null : Collection("webpages_Membership").Find(new BsonDocument("UserId", userId)).FirstOrDefault();
            if (account == null || password == null || Hash(password, Convert.FromBase64String(account["Salt"].AsString)) != account["PasswordHash"].AsString)
            {
                return false;
            }
            FormsAuthentication.SetAuthCookie(userName, persistCookie);
            return true;
        }

        public static void Logout()
        {
            FormsAuthentication.SignOut();
        }

        private static string Hash(string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        private static IMongoCollection<BsonDocument> Collection(string name)
        {
            var url = MongoUrl.Create(ConfigurationManager.ConnectionStrings["MongoDB"].ConnectionString);
            return new MongoClient(url).GetDatabase(url.DatabaseName).GetCollection<BsonDocument>(name);
        }
    }
}
