/*
 * Tests two UtilityService helpers directly, without the site. It also defines PageServer, the
 * loopback HTTP server that these tests and the site tests use to serve a fixed page. PageServer
 * announces its port ahead of time through NextPort, so a page can contain its own address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MVCMongo.Services;
using Xunit;

namespace MVCMongo.Tests
{
    public class UtilityServiceTests
    {
        [Fact]
        public void FeedImageNamesKeepOnlyLettersDigitsAndUnderscoresWithDashesForSpacesAndDots()
        {
            // Spaces become dashes, the colon and exclamation mark are dropped, and the underscore
            // stays, so the title gives Mars-rover_2-lands-today.
            Assert.Equal("Mars-rover_2-lands-today", UtilityService.RemoveSpecialCharacters("Mars rover_2 lands: today!"));
            // A dot becomes a dash just like a space, so v1.2 final gives v1-2-final.
            Assert.Equal("v1-2-final", UtilityService.RemoveSpecialCharacters("v1.2 final"));
        }

        [Fact]
        public void AnArticleImageIsTheFirstAbsoluteJpgInAnImageFolder()
        {
            using (var site = new PageServer(
                "<img src=\"/images/relative.jpg\"><img src=\"http://127.0.0.1/ads/banner.jpg\">" +
                "<img src='http://127.0.0.1/images/logo.png'><img src=http://127.0.0.1/images/Article.JPG>"))
            {
                // The relative image, the one outside an images folder and the png are skipped,
                // and the unquoted .JPG is taken. Quoting style and extension case therefore do
                // not matter.
                Assert.Equal("http://127.0.0.1/images/Article.JPG", UtilityService.GetImageUrlFromSite(site.Address));
            }
            using (var site = new PageServer("<img src=\"http://127.0.0.1/other/photo.jpg\">"))
            {
                // A page with no matching image gives null.
                Assert.Null(UtilityService.GetImageUrlFromSite(site.Address));
            }
        }
    }

    /// <summary>
    /// Serves one HTML page on a free loopback port, as 127.0.0.1 and as localhost.
    /// </summary>
    public sealed class PageServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public PageServer(string body)
        {
            // The address uses the port announced earlier, and then a fresh port is announced for
            // the next server.
            this.Address = "http://127.0.0.1:" + NextPort + "/";
            NextPort = FreePort();
            this.listener.Prefixes.Add(this.Address);
            // Both prefixes serve the same page, so tests can reach it under either host name.
            this.listener.Prefixes.Add(this.Address.Replace("127.0.0.1", "localhost"));
            this.listener.Start();
            // A background thread answers every request with the same body until Close makes
            // GetContext throw, which ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = this.listener.GetContext();
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.ContentType = "text/html";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The port that the next server takes, so that a page can name its own address.
        /// </summary>
        public static int NextPort { get; private set; } = FreePort();

        public string Address { get; private set; }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Binding to port 0 lets the system pick a free port, which is read and then released.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}
