using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MVCMongo.Tests
{
    /// <summary>
    /// Runs the MongoDB stand-in of stubs/ on a free loopback port with a data folder of its own,
    /// and points the MongoDB connection string at it.
    /// </summary>
    public sealed class MongoStandIn : IDisposable
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// Each instance gets its own folder, named with 32 hex digits from a new Guid, so separate
        /// runs do not share data.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "mvcmongo-tests-" + Guid.NewGuid().ToString("N"));
        private readonly int port;
        private Process server;

        public MongoStandIn()
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped at
            // once so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // WebSecurity reads this connection string on every call and takes the database name
            // from its path, so accounts are stored in MVCMongoTests.
            ConfigurationManager.ConnectionStrings["MongoDB"].ConnectionString = "mongodb://127.0.0.1:" + this.port + "/MVCMongoTests";
            this.Start();
        }

        public void Restart()
        {
            // The port and data folder stay the same, so the connection string set in the
            // constructor still fits.
            this.Stop();
            this.Start();
        }

        public void Dispose()
        {
            this.Stop();
            Directory.Delete(this.dataFolder, true);
        }

        private void Start()
        {
            // The dll path and data folder are quoted so paths with spaces stay single arguments.
            // Redirecting output requires UseShellExecute to be false.
            this.server = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(Root, "build", "mongo", "MongoServer.dll") + "\" " + this.port + " \"" + this.dataFolder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server writes its first line, so Start returns only after that
            // output.
            this.server.StandardOutput.ReadLine();
        }

        private void Stop()
        {
            this.server.Kill();
            // Waiting for exit means the process has ended before a new Start or the folder
            // delete.
            this.server.WaitForExit();
        }

        private static string FindRoot()
        {
            // BaseDirectory ends with a separator, so each step trims it and goes up one level.
            // For example, /r/tests/bin/ becomes /r/tests. A file named run.sh must exist in that
            // folder or one of its ancestors.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "run.sh")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }
    }

    /// <summary>
    /// xUnit creates one MongoStandIn for all test classes marked with the "mongo" collection and
    /// disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("mongo")]
    public class MongoCollection : ICollectionFixture<MongoStandIn>
    {
    }
}
