/*
 * Provides the shared harness for the site tests. SiteFixture runs run.sh to start the site once
 * for the site collection and to stop it afterwards. Browser is the HTTP client each test uses as
 * one visitor. It sends requests to SiteFixture.Address through its own cookie container, blocks
 * until each reply arrives, and keeps the last response so tests can read its status and final
 * path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace MVCMongo.Tests
{
    /// <summary>
    /// Starts the site as the README does, on port 8089 with an empty data folder, and stops it.
    /// The site may fetch the tests' pages on 127.0.0.1, but no other host of this machine.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        public const string Address = "http://127.0.0.1:8089";
        /// <summary>
        /// Local.config lives in src/App_Data under the repository root and exists only for the
        /// fixture's lifetime.
        /// </summary>
        private static readonly string LocalConfig = Path.Combine(MongoStandIn.Root, "src", "App_Data", "Local.config");

        public SiteFixture()
        {
            // The config is written before the start and is deleted only after the stop.
            File.WriteAllText(LocalConfig, "<appSettings><add key=\"AllowedPrivateHosts\" value=\"127.0.0.1\" /></appSettings>");
            string output = Run("start 8089");
            // Start must print the site address; otherwise construction fails, and every test in
            // the collection fails with it.
            Assert.Contains("The site is at " + Address, output);
        }

        public void Dispose()
        {
            Run("stop");
            File.Delete(LocalConfig);
        }

        private static string Run(string arguments)
        {
            var start = new ProcessStartInfo("bash", "run.sh " + arguments)
            {
                WorkingDirectory = MongoStandIn.Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Every Run call, start and stop alike, sets DATA_DIR to a new temporary folder name
            // built from a fresh GUID.
            start.EnvironmentVariables["DATA_DIR"] = Path.Combine(Path.GetTempPath(), "mvcmongo-site-" + Guid.NewGuid().ToString("N"));
            using (Process process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither pipe can fill up and stall the script.
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit fails the assertion, with both streams as its message.
                Assert.True(process.ExitCode == 0, output + error);
                return output;
            }
        }
    }

    /// <summary>
    /// xUnit creates one SiteFixture for all classes marked with this collection before their first
    /// test, disposes it after the last, and runs those classes one after another.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>
    /// One visitor of the site, keeping its cookies.
    /// </summary>
    public class Browser
    {
        /// <summary>
        /// The handler stores and sends cookies through this container, so cookies set by earlier
        /// replies go out with later requests.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        private readonly HttpClient client;

        public Browser()
        {
            this.client = new HttpClient(new HttpClientHandler { CookieContainer = this.cookies }) { BaseAddress = new Uri(SiteFixture.Address) };
        }

        public HttpResponseMessage Response { get; private set; }

        /// <summary>
        /// The path of the page the last request ended on, after redirects.
        /// </summary>
        public string Path
        {
            // The handler follows redirects, and RequestMessage then holds the last request, so
            // this is the final path and query. It throws if nothing has been sent yet.
            get { return this.Response.RequestMessage.RequestUri.PathAndQuery; }
        }

        public string Get(string path)
        {
            return this.Send(new HttpRequestMessage(HttpMethod.Get, path));
        }

        public string Post(string path, params string[] fields)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            // Fields alternate name and value; an odd count makes fields[i + 1] throw on the last
            // name.
            for (int i = 0; i < fields.Length; i += 2)
            {
                pairs.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            }
            return this.Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(pairs) });
        }

        public string PostJson(string path, string json)
        {
            return this.Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }

        public string PostFile(string path, string field, string fileName, params string[] fields)
        {
            var content = new MultipartFormDataContent();
            for (int i = 0; i < fields.Length; i += 2)
            {
                content.Add(new StringContent(fields[i + 1]), fields[i]);
            }
            // The file part comes after the text fields and always carries the same four bytes,
            // whatever fileName says.
            content.Add(new ByteArrayContent(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }), field, fileName);
            return this.Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = content });
        }

        /// <summary>
        /// Posts a form of the page at formPath with the page's anti-forgery token.
        /// </summary>
        public string Submit(string formPath, string action, params string[] fields)
        {
            // The token is taken from the hidden input of a freshly fetched form page, and that
            // fetch also passes through the visitor's cookie container.
            string token = Regex.Match(this.Get(formPath), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return this.Post(action, new[] { "__RequestVerificationToken", token }.Concat(fields).ToArray());
        }

        public string Register(string userName, string firstName, string lastName)
        {
            // Every user registers with the same password.
            return this.Submit("/Account/Register", "/Account/Register", "UserName", userName, "Password", "secret", "FirstName", firstName, "LastName", lastName);
        }

        public string CookieValue(string name)
        {
            // Throws if the cookie is absent, because the collection's indexer then gives null.
            return this.cookies.GetCookies(new Uri(SiteFixture.Address))[name].Value;
        }

        public void SetCookie(string name, string value)
        {
            this.cookies.Add(new Uri(SiteFixture.Address), new Cookie(name, value));
        }

        private string Send(HttpRequestMessage request)
        {
            // Blocks on the task. The reply is kept whatever its status code, and callers read
            // Response to check it.
            this.Response = this.client.SendAsync(request).Result;
            return this.Response.Content.ReadAsStringAsync().Result;
        }
    }
}
