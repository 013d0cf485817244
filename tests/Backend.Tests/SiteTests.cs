/*
 * Runs the site program from stubs/IIPlusSite under mono as a separate process and calls its pages
 * over HTTP. SiteFixture walks up to Backend.sln to find the repository, picks a free port, and
 * polls until /photo.png answers. Call parses the secret page's reply with ForceParse, so a page
 * that is not a table throws. The tests cover login keys, search, the rendered mail list and
 * CheckPass through CLSIfaceURS.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using inc.BaseClass;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The stand-in site (stubs/IIPlusSite) started as the README starts it, on a free loopback port.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public readonly string Url;
        private readonly Process host;

        public SiteFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Backend.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            int port = FakeSite.FreePort();
            Url = "http://127.0.0.1:" + port;
            ProcessStartInfo psi = new ProcessStartInfo("mono", "IIPlusSite.exe port:" + port)
            {
                WorkingDirectory = Path.Combine(dir, "stubs", "IIPlusSite", "bin"),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all makes mono ignore case and slash direction in the program's file
            // paths.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            host = Process.Start(psi);
            // Output is redirected and drained asynchronously, so a full output buffer cannot
            // stall the site.
            host.OutputDataReceived += delegate { };
            host.BeginOutputReadLine();
            // Up to 600 tries of 100 ms, about a minute, for the site to start answering.
            for (int i = 0; i < 600 && Get("/photo.png") == null; i++) Thread.Sleep(100);
        }

        /// <summary>
        /// The page's text, or null when the host does not answer.
        /// </summary>
        public string Get(string path)
        {
            // Any WebException, including an error status, becomes null.
            try { return Encoding.UTF8.GetString(new WebClient().DownloadData(Url + path)); }
            catch (WebException) { return null; }
        }

        public CLSHashtable Call(string query)
        {
            return new CLSHashtable().ForceParse.initWithNSString(Get("/secret/ForIIPlus.aspx?" + query));
        }

        public void Dispose()
        {
            host.Kill();
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture site;

        public SiteTests(SiteFixture site)
        {
            this.site = site;
        }

        private string Login()
        {
            // User 1001 with code c1001 is the login the site accepts; the other tests build on
            // its lkey.
            return site.Call("type=validate&uid=1001&code=c1001")["lkey"].ValueString;
        }

        [Fact]
        public void ValidateAcceptsOnlyTheRightCode()
        {
            CLSHashtable good = site.Call("type=validate&uid=1001&code=c1001");
            Assert.True(good["Succeed"].ValueBool);
            Assert.NotEqual("", good["lkey"].ValueString);

            CLSHashtable wrong = site.Call("type=validate&uid=1001&code=c1002");
            Assert.False(wrong["Succeed"].ValueBool);
            // Has checks presence, while reading a missing key would only give an empty value.
            Assert.False(wrong.Has("lkey"));
            // An unknown lkey is refused.
            Assert.False(site.Call("type=getfriend&lkey=nokey")["Succeed"].ValueBool);
        }

        [Fact]
        public void SearchFiltersByAgeRange()
        {
            // Ages 24 to 30 match exactly one user, 1004, and photo addresses are built on the
            // site's own URL, port included.
            CLSHashtable found = site.Call("type=search&prov=&city=&minage=24&maxage=30&pagenum=1&lkey=" + Login());

            Assert.True(found["Succeed"].ValueBool);
            CLSArrayList list = found["list"].ValueCLSArrayList;
            Assert.Single(list);
            Assert.Equal(1004, list[0]["dytid"].ValueInt);
            Assert.StartsWith(site.Url, list[0]["photo"].ValueString);
        }

        [Fact]
        public void MailListRendersTheUsersMails()
        {
            string page = site.Get("/secret/IIPlus/MailList.aspx?lkey=" + Login());

            Assert.Contains("function reloadlist()", page);
            Assert.Contains("<a href=\"javascript:openmail(1)\">小红</a>", page);
            Assert.Contains("你好，周末一起去爬山吗？", page);
            // No {# placeholder may survive the template rendering.
            Assert.DoesNotContain("{#", page);
            // An unknown lkey gets the message page instead of the list.
            Assert.Contains("请先验证", site.Get("/secret/IIPlus/MailList.aspx?lkey=nokey"));
        }

        [Fact]
        public void CheckPassMatchesAccountAndPassword()
        {
            string iface = site.Url + "/passport/CheckPass.aspx";
            // The right password succeeds, and a different one for the same account fails.
            Assert.True(new CLSIfaceURS().initWithConfig(iface, "gate", "pp").Func_CheckPass("", false, "xiaohong", "pass1002").Succeed);
            Assert.False(new CLSIfaceURS().initWithConfig(iface, "gate", "pp").Func_CheckPass("", false, "xiaohong", "pass1001").Succeed);
        }
    }
}
