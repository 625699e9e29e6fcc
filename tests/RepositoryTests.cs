/*
 * Checks RepositoryBaseMongo, and the UtilityService and FeedsCommentController queries that read
 * through it, against the database behind MongoStandIn shared by the mongo collection. Each test
 * writes to a collection name of its own and then reads the data back through the code under test.
 */
using System.Linq;
using DataMongo;
using MVCMongo.Controllers;
using MVCMongo.Entities;
using MVCMongo.Models;
using MVCMongo.Services;
using Xunit;

namespace MVCMongo.Tests
{
    [Collection("mongo")]
    public class RepositoryTests
    {
        private readonly MongoStandIn mongo;

        public RepositoryTests(MongoStandIn mongo)
        {
            this.mongo = mongo;
        }

        [Fact]
        public void SavedDocumentsAreReadBackReplacedDeletedAndKeptAcrossRestarts()
        {
            var repository = new RepositoryBaseMongo("RoundTrip");
            repository.InsertOrUpdate(new Album { AlbumId = 1, UserId = 7, Name = "Holiday" });
            repository.InsertOrUpdate(new Album { AlbumId = 2, UserId = 7, Name = "Work" });

            // A read-back album that is edited and saved again replaces its document rather than
            // adding one: two names remain, Summer and Work in AlbumId order.
            Album stored = repository.GetAll<Album>().Single(a => a.AlbumId == 1);
            stored.Name = "Summer";
            repository.InsertOrUpdate(stored);
            Assert.Equal(new[] { "Summer", "Work" }, repository.GetAll<Album>().OrderBy(a => a.AlbumId).Select(a => a.Name));

            // After the restart, a fresh repository on the same name still finds both albums.
            this.mongo.Restart();
            Assert.Equal(2, new RepositoryBaseMongo("RoundTrip").GetAll<Album>().Count());

            // Both delete forms are exercised: by _id, then by the entity itself.
            repository.Delete<Album>(stored._id);
            repository.Delete(repository.GetAll<Album>().Single());
            Assert.Empty(repository.GetAll<Album>());
        }

        [Fact]
        public void AFriendListReadsBothSidesOfAFriendshipOnce()
        {
            var friends = new RepositoryBaseMongo("FriendList");
            friends.InsertOrUpdate(new FriendList { FriendListId = 1, MyId = 3, FriendId = 7 });
            friends.InsertOrUpdate(new FriendList { FriendListId = 2, MyId = 7, FriendId = 3 });
            friends.InsertOrUpdate(new FriendList { FriendListId = 3, MyId = 9, FriendId = 3 });

            // Rows 3 to 7 and 7 to 3 describe one friendship, and 9 to 3 another, so the list for
            // 3 holds 7 just once, plus 9.
            Assert.Equal(new[] { 7, 9 }, UtilityService.GetFriendList(3).OrderBy(x => x));
        }

        [Fact]
        public void AnAlbumCoverIsItsLastPhoto()
        {
            var photos = new RepositoryBaseMongo("Photos");
            photos.InsertOrUpdate(new Photos { PhotoId = 1, AlbumId = 5, PhotoUrl = "first.jpg" });
            photos.InsertOrUpdate(new Photos { PhotoId = 2, AlbumId = 5, PhotoUrl = "last.jpg" });
            photos.InsertOrUpdate(new Photos { PhotoId = 3, AlbumId = 6, PhotoUrl = "other.jpg" });

            // Album 5's cover is the photo inserted last; an album with no photos gives an empty
            // string.
            Assert.Equal("last.jpg", UtilityService.GetImageByAlbumId(5));
            Assert.Equal("", UtilityService.GetImageByAlbumId(99));
        }

        [Fact]
        public void HotListsByViewsThenNewestFirst()
        {
            var posts = new RepositoryBaseMongo("FeedPost");
            posts.InsertOrUpdate(new FeedPost { FeedPostId = 1, Title = "a", NumberofViews = 5 });
            posts.InsertOrUpdate(new FeedPost { FeedPostId = 2, Title = "b", NumberofViews = 50 });
            posts.InsertOrUpdate(new FeedPost { FeedPostId = 3, Title = "c", NumberofViews = 5 });

            // GetPosts returns a non-generic sequence, so FeedPostId is read by reflection. Post 2
            // leads with 50 views, and the tie at 5 views puts the higher id 3 before 1.
            var hot = ((System.Collections.IEnumerable)new FeedsCommentController().GetPosts(3, 0)).Cast<object>();
            Assert.Equal(new[] { 2, 3, 1 }, hot.Select(p => (int)p.GetType().GetProperty("FeedPostId").GetValue(p)));
        }
    }
}
