// Stand-in for a MongoDB server, which no registry serves here: a small server that speaks the
// MongoDB wire protocol on a loopback port and stores documents for real, one file of BSON
// documents for each collection under the data folder it is given (read at start, written on
// each change). It answers the commands the .NET driver sends for this site: hello/isMaster,
// buildInfo, ping, find, insert, update (replacement, upsert), delete, drop and endSessions.
// Filters are equality on top-level fields.
// Usage: dotnet MongoServer.dll <port> <data folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    public static class Program
    {
        private const int OpReply = 1;
        private const int OpQuery = 2004;
        private const int OpMsg = 2013;

        private static readonly object storeLock = new object();
        private static readonly Dictionary<string, List<BsonDocument>> collections = new Dictionary<string, List<BsonDocument>>();
        private static string dataFolder;
        private static int nextRequestId;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 27017;
            dataFolder = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
            Load();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("MongoDB stand-in listening on 127.0.0.1:" + port + ", data in " + dataFolder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Load()
        {
            Directory.CreateDirectory(dataFolder);
            foreach (string database in Directory.GetDirectories(dataFolder))
            {
                foreach (string file in Directory.GetFiles(database, "*.bson"))
                {
                    var documents = new List<BsonDocument>();
                    using (var stream = File.OpenRead(file))
                    {
                        while (stream.Position < stream.Length)
                        {
                            documents.Add(BsonSerializer.Deserialize<BsonDocument>(new BsonBinaryReader(stream)));
                        }
                    }
                    collections[Path.GetFileName(database) + "." + Path.GetFileNameWithoutExtension(file)] = documents;
                }
            }
        }

        private static void Save(string ns)
        {
            int dot = ns.IndexOf('.');
            string folder = Path.Combine(dataFolder, ns.Substring(0, dot));
            string file = Path.Combine(folder, ns.Substring(dot + 1) + ".bson");
            Directory.CreateDirectory(folder);
            if (!collections.ContainsKey(ns))
            {
                File.Delete(file);
                return;
            }
            using (var stream = File.Create(file + ".tmp"))
            {
                foreach (BsonDocument document in collections[ns])
                {
                    byte[] bytes = document.ToBson();
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            File.Move(file + ".tmp", file, true);
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] header = new byte[16];
                    while (ReadExactly(stream, header))
                    {
                        int length = BitConverter.ToInt32(header, 0);
                        int requestId = BitConverter.ToInt32(header, 4);
                        int opCode = BitConverter.ToInt32(header, 12);
                        byte[] body = new byte[length - 16];
                        if (!ReadExactly(stream, body))
                        {
                            return;
                        }
                        byte[] reply = opCode == OpQuery ? AnswerQuery(body, requestId) : opCode == OpMsg ? AnswerMsg(body, requestId) : null;
                        if (reply == null)
                        {
                            return;
                        }
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// The legacy OP_QUERY, which the driver uses only for its first handshake on db.$cmd.
        /// </summary>
        private static byte[] AnswerQuery(byte[] body, int requestId)
        {
            int position = 4;
            string fullName = ReadCString(body, ref position);
            position += 8;
            BsonDocument query = ReadDocument(body, ref position);
            if (query.Contains("$query"))
            {
                query = query["$query"].AsBsonDocument;
            }
            BsonDocument answer = Run(fullName.Substring(0, fullName.IndexOf('.')), query);
            byte[] document = answer.ToBson();
            var output = new MemoryStream();
            WriteHeader(output, 16 + 20 + document.Length, requestId, OpReply);
            output.Write(BitConverter.GetBytes(0), 0, 4);
            output.Write(BitConverter.GetBytes(0L), 0, 8);
            output.Write(BitConverter.GetBytes(0), 0, 4);
            output.Write(BitConverter.GetBytes(1), 0, 4);
            output.Write(document, 0, document.Length);
            return output.ToArray();
        }

        /// <summary>
        /// OP_MSG: a kind-0 section holds the command, kind-1 sections carry its document lists.
        /// </summary>
        private static byte[] AnswerMsg(byte[] body, int requestId)
        {
            uint flags = BitConverter.ToUInt32(body, 0);
            int end = (flags & 1) != 0 ? body.Length - 4 : body.Length;
            int position = 4;
            BsonDocument command = null;
            while (position < end)
            {
                byte kind = body[position++];
                if (kind == 0)
                {
                    command = ReadDocument(body, ref position);
                }
                else
                {
                    int sectionEnd = position + BitConverter.ToInt32(body, position);
                    position += 4;
                    string identifier = ReadCString(body, ref position);
                    var documents = new BsonArray();
                    while (position < sectionEnd)
                    {
                        documents.Add(ReadDocument(body, ref position));
                    }
                    command[identifier] = documents;
                }
            }
            BsonDocument answer = Run(command.GetValue("$db", "admin").AsString, command);
            byte[] document = answer.ToBson();
            var output = new MemoryStream();
            WriteHeader(output, 16 + 5 + document.Length, requestId, OpMsg);
            output.Write(BitConverter.GetBytes(0), 0, 4);
            output.WriteByte(0);
            output.Write(document, 0, document.Length);
            return output.ToArray();
        }

        private static BsonDocument Run(string database, BsonDocument command)
        {
            string name = command.GetElement(0).Name;
            try
            {
                lock (storeLock)
                {
                    switch (name.ToLowerInvariant())
                    {
                        case "hello":
                        case "ismaster":
                            return new BsonDocument
                            {
                                { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                                { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 },
                                { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                                { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", Interlocked.Increment(ref nextRequestId) },
                                { "minWireVersion", 0 }, { "maxWireVersion", 13 }, { "readOnly", false }, { "ok", 1.0 }
                            };
                        case "buildinfo":
                            return new BsonDocument { { "version", "5.0.0" }, { "versionArray", new BsonArray { 5, 0, 0, 0 } }, { "ok", 1.0 } };
                        case "ping":
                        case "endsessions":
                            return new BsonDocument("ok", 1.0);
                        case "find":
                            return Find(database + "." + command[0].AsString, command);
                        case "insert":
                            return Insert(database + "." + command[0].AsString, command["documents"].AsBsonArray);
                        case "update":
                            return Update(database + "." + command[0].AsString, command["updates"].AsBsonArray);
                        case "delete":
                            return Delete(database + "." + command[0].AsString, command["deletes"].AsBsonArray);
                        case "drop":
                            return Drop(database + "." + command[0].AsString);
                        default:
                            return Error(59, "no such command: '" + name + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                return Error(2, ex.Message);
            }
        }

        private static BsonDocument Find(string ns, BsonDocument command)
        {
            BsonDocument filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
            IEnumerable<BsonDocument> found = Documents(ns).Where(d => Matches(d, filter));
            if (command.Contains("skip"))
            {
                found = found.Skip(command["skip"].ToInt32());
            }
            int limit = command.Contains("limit") ? Math.Abs(command["limit"].ToInt32()) : 0;
            if (limit > 0)
            {
                found = found.Take(limit);
            }
            var cursor = new BsonDocument { { "firstBatch", new BsonArray(found) }, { "id", 0L }, { "ns", ns } };
            return new BsonDocument { { "cursor", cursor }, { "ok", 1.0 } };
        }

        private static BsonDocument Insert(string ns, BsonArray documents)
        {
            List<BsonDocument> collection = Documents(ns);
            foreach (BsonDocument document in documents.Cast<BsonDocument>())
            {
                if (!document.Contains("_id"))
                {
                    document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                }
                if (collection.Any(d => d["_id"].Equals(document["_id"])))
                {
                    Save(ns);
                    return Error(11000, "E11000 duplicate key error collection: " + ns + " index: _id_");
                }
                collection.Add(document);
            }
            Save(ns);
            return new BsonDocument { { "n", documents.Count }, { "ok", 1.0 } };
        }

        /// <summary>
        /// Each update replaces the first matching document with u, or inserts u when nothing
        /// matches and upsert is set.
        /// </summary>
        private static BsonDocument Update(string ns, BsonArray updates)
        {
            List<BsonDocument> collection = Documents(ns);
            int matched = 0;
            var upserted = new BsonArray();
            for (int i = 0; i < updates.Count; i++)
            {
                BsonDocument update = updates[i].AsBsonDocument;
                BsonDocument query = update["q"].AsBsonDocument;
                BsonDocument replacement = update["u"].AsBsonDocument;
                if (replacement.Names.Any(n => n.StartsWith("$")))
                {
                    return Error(9, "only replacement updates are supported");
                }
                int index = collection.FindIndex(d => Matches(d, query));
                if (index >= 0)
                {
                    replacement["_id"] = collection[index]["_id"];
                    collection[index] = replacement;
                    matched++;
                }
                else if (update.GetValue("upsert", false).ToBoolean())
                {
                    if (!replacement.Contains("_id"))
                    {
                        replacement.InsertAt(0, new BsonElement("_id", query.GetValue("_id", ObjectId.GenerateNewId())));
                    }
                    collection.Add(replacement);
                    upserted.Add(new BsonDocument { { "index", i }, { "_id", replacement["_id"] } });
                }
            }
            Save(ns);
            var answer = new BsonDocument { { "n", matched + upserted.Count }, { "nModified", matched } };
            if (upserted.Count > 0)
            {
                answer["upserted"] = upserted;
            }
            answer["ok"] = 1.0;
            return answer;
        }

        private static BsonDocument Delete(string ns, BsonArray deletes)
        {
            List<BsonDocument> collection = Documents(ns);
            int removed = 0;
            foreach (BsonDocument delete in deletes.Cast<BsonDocument>())
            {
                BsonDocument query = delete["q"].AsBsonDocument;
                if (delete.GetValue("limit", 0).ToInt32() == 1)
                {
                    int index = collection.FindIndex(d => Matches(d, query));
                    if (index >= 0)
                    {
                        collection.RemoveAt(index);
                        removed++;
                    }
                }
                else
                {
                    removed += collection.RemoveAll(d => Matches(d, query));
                }
            }
            Save(ns);
            return new BsonDocument { { "n", removed }, { "ok", 1.0 } };
        }

        private static BsonDocument Drop(string ns)
        {
            if (!collections.Remove(ns))
            {
                return Error(26, "ns not found");
            }
            Save(ns);
            return new BsonDocument { { "ns", ns }, { "ok", 1.0 } };
        }

        private static List<BsonDocument> Documents(string ns)
        {
            if (!collections.TryGetValue(ns, out List<BsonDocument> documents))
            {
                documents = new List<BsonDocument>();
                collections[ns] = documents;
            }
            return documents;
        }

        private static bool Matches(BsonDocument document, BsonDocument filter)
        {
            return filter.All(e => document.Contains(e.Name) && document[e.Name].Equals(e.Value));
        }

        private static BsonDocument Error(int code, string message)
        {
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code } };
        }

        private static BsonDocument ReadDocument(byte[] buffer, ref int position)
        {
            int size = BitConverter.ToInt32(buffer, position);
            BsonDocument document = BsonSerializer.Deserialize<BsonDocument>(new ArraySegment<byte>(buffer, position, size).ToArray());
            position += size;
            return document;
        }

        private static string ReadCString(byte[] buffer, ref int position)
        {
            int end = Array.IndexOf(buffer, (byte)0, position);
            string text = Encoding.UTF8.GetString(buffer, position, end - position);
            position = end + 1;
            return text;
        }

        private static void WriteHeader(Stream output, int length, int responseTo, int opCode)
        {
            output.Write(BitConverter.GetBytes(length), 0, 4);
            output.Write(BitConverter.GetBytes(Interlocked.Increment(ref nextRequestId)), 0, 4);
            output.Write(BitConverter.GetBytes(responseTo), 0, 4);
            output.Write(BitConverter.GetBytes(opCode), 0, 4);
        }
    }
}
