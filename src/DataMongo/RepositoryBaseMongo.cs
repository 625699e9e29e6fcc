using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;

namespace DataMongo
{
    /// <summary>
    /// Reads and writes the documents of one collection of the database that the MongoDB
    /// connection string of the configuration names.
    /// </summary>
    public class RepositoryBaseMongo
    {
        private static readonly ConcurrentDictionary<string, int> lastIds = new ConcurrentDictionary<string, int>();
        private readonly string collectionName;
        private readonly IMongoDatabase database;

        static RepositoryBaseMongo()
        {
            ConventionRegistry.Register("IgnoreExtraElements", new ConventionPack { new IgnoreExtraElementsConvention(true) }, t => true);
        }

        public RepositoryBaseMongo(string collectionName)
        {
            var url = MongoUrl.Create(ConfigurationManager.ConnectionStrings["MongoDB"].ConnectionString);
            // Clients with the same settings share one connection pool inside the driver.
            this.database = new MongoClient(url).GetDatabase(url.DatabaseName);
            this.collectionName = collectionName;
        }

        /// <summary>
        /// Every document of the collection, queried in memory.
        /// </summary>
        public IQueryable<T> GetAll<T>()
        {
            return Collection<T>().Find(FilterDefinition<T>.Empty).ToList().AsQueryable();
        }

        /// <summary>
        /// Inserts an entity whose _id is empty, and replaces the document with its _id otherwise.
        /// </summary>
        public void InsertOrUpdate<T>(T entity)
        {
            ObjectId id = IdOf(entity);
            if (id == ObjectId.Empty)
            {
                Collection<T>().InsertOne(entity);
            }
            else
            {
                Collection<T>().ReplaceOne(Builders<T>.Filter.Eq("_id", id), entity, new ReplaceOptions { IsUpsert = true });
            }
        }

        /// <summary>
        /// The id that follows both the largest id read from the collection and every id given out
        /// for it before, so that two requests that read the same largest id get different ones.
        /// </summary>
        public int NextId(int largestId)
        {
            return lastIds.AddOrUpdate(this.collectionName, largestId + 1, (name, last) => Math.Max(last, largestId) + 1);
        }

        public void Delete<T>(ObjectId id)
        {
            Collection<T>().DeleteOne(Builders<T>.Filter.Eq("_id", id));
        }

        public void Delete<T>(T entity)
        {
            Delete<T>(IdOf(entity));
        }

        private IMongoCollection<T> Collection<T>()
        {
            return this.database.GetCollection<T>(this.collectionName);
        }

        private static ObjectId IdOf<T>(T entity)
        {
            return (ObjectId)BsonClassMap.LookupClassMap(typeof(T)).IdMemberMap.Getter(entity);
        }
    }
}
