/*
 * Drives the named-pipe server end to end. PipeFixture starts NativeNamedPipeServer on a
 * background thread under a random pipe name and points Config.Instance.ServiceUrl at a FakeSite,
 * whose answers come from Reply. Each request is one line of table text, and Ask writes several
 * lines on one connection and reads one answer line per request. Tests share the fixture, the
 * site's request log and the IIPlus.Instance singleton, so a test needing a login key sends
 * validate itself. Window tests find forms by name in Application.OpenForms and reach their
 * threads with Invoke, and BkImageTests checks nine-slice drawing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using iiPipeServer;
using inc.BaseClass;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The pipe server started as Program.Main starts it, against a FakeSite in place of the site.
    /// </summary>
    public class PipeFixture : IDisposable
    {
        public readonly FakeSite Site;
        /// <summary>
        /// A fresh suffix per fixture keeps repeated or parallel runs from meeting an existing pipe
        /// of the same name.
        /// </summary>
        public readonly string PipeName = "iiTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly byte[] photo;

        public PipeFixture()
        {
            // A real 4×4 PNG is served at /p.png, so avatar downloads get an image that decodes.
            MemoryStream ms = new MemoryStream();
            new Bitmap(4, 4).Save(ms, ImageFormat.Png);
            photo = ms.ToArray();
            Site = new FakeSite(Reply);
            // Set before the server thread starts, so the first request already sees this address.
            Config.Instance.ServiceUrl = Site.Url;
            // The thread is a background thread, so it does not keep the test process alive after
            // the run.
            new Thread(new NativeNamedPipeServer(@"\\.\pipe\" + PipeName, 1024).Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Answers a path and its query values with bytes for the image, plain text, or a
        /// KeyValuePair of status code and body. getfate uses the KeyValuePair form to reply with
        /// status 500.
        /// </summary>
        private object Reply(string path, NameValueCollection q)
        {
            if (path == "/p.png") return photo;
            if (path != "/secret/ForIIPlus.aspx") return "not found";
            switch (q["type"])
            {
                case "validate":
                    // broken gets markup, so the server's table parse fails. Only uid 5 with code
                    // good logs in, handing out lkey LK.
                    if (q["code"] == "broken") return "<html>error</html>";
                    return q["uid"] == "5" && q["code"] == "good"
                        ? "{\"Succeed\":true,\"Code\":0,\"Message\":\"ok\",\"lkey\":\"LK\",\"rsakey\":\"RK\"}"
                        : "{\"Succeed\":false,\"Code\":2,\"Message\":\"wrong code\"}";
                case "getfriend":
                    // Succeed depends on the caller passing LK from validate, and the photo points
                    // back at /p.png on this same site.
                    return "{\"Succeed\":" + (q["lkey"] == "LK" ? "true" : "false") + ",\"Code\":0,\"Message\":\"\",\"list\":[{\"dytid\":7,\"uid\":70,\"nick\":\"Bo\",\"photo\":\""
                        + Site.Url + "/p.png\",\"desc\":\"d\",\"sex\":true,\"age\":20}]}";
                case "sendmail":
                case "befriend":
                    return "{\"Succeed\":true,\"Code\":0,\"Message\":\"sent\"}";
                case "getfate":
                    return new KeyValuePair<int, string>(500, "{\"Succeed\":false,\"Code\":3,\"Message\":\"busy\"}");
            }
            return "{\"Succeed\":false,\"Code\":1,\"Message\":\"unknown\"}";
        }

        /// <summary>
        /// Sends each line on one connection and gives the answers.
        /// </summary>
        public string[] Ask(params string[] lines)
        {
            // All lines share one connection, so this also checks that the server keeps reading
            // after each answer.
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                pipe.Connect(10000);
                StreamReader reader = new StreamReader(pipe, Encoding.UTF8);
                // UTF8Encoding(false) sends no byte-order mark ahead of the first line.
                StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false));
                string[] answers = new string[lines.Length];
                for (int i = 0; i < lines.Length; i++)
                {
                    writer.WriteLine(lines[i]);
                    // Without the flush the line would stay in the writer's buffer and ReadLine
                    // would wait for an answer that never comes.
                    writer.Flush();
                    answers[i] = reader.ReadLine();
                }
                return answers;
            }
        }

        public CLSHashtable AskOne(string line)
        {
            // ForceParse makes a non-table answer throw here instead of reading as empty values.
            return new CLSHashtable().ForceParse.initWithNSString(Ask(line)[0]);
        }

        public void Dispose()
        {
            // Only the site needs closing; the pipe thread is a background thread.
            Site.Dispose();
        }
    }

    public class PipeServerTests : IClassFixture<PipeFixture>
    {
        private readonly PipeFixture fx;

        public PipeServerTests(PipeFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about ten seconds, then asks once more so the result is
        /// the final state.
        /// </summary>
        private static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        [Fact]
        public void ValidateThenGetFriendFillsTheUserCache()
        {
            // The answer to the client leaves lkey out, while IIPlus.Instance keeps LK for later
            // calls.
            CLSHashtable validate = fx.AskOne("{\"type\":\"validate\",\"dytid\":5,\"token\":\"good\"}");
            Assert.True(validate["Succeed"].ValueBool);
            Assert.False(validate.ContainsKey("lkey"));
            Assert.Equal("LK", IIPlus.Instance.lkey);

            // Counts are taken relative to asked because other tests send getfriend to the same
            // site.
            int asked = fx.Site.OfType("getfriend").Count;
            // The second getfriend must come from the cache: it gives the same text, and only one
            // more request reaches the site.
            string[] answers = fx.Ask("{\"type\":\"getfriend\"}", "{\"type\":\"getfriend\"}", "{\"type\":\"getuser\",\"dytid\":7}");
            CLSHashtable friends = new CLSHashtable().initWithNSString(answers[0]);
            Assert.True(friends["Succeed"].ValueBool);
            Assert.Equal("Bo", friends["list"].ValueCLSArrayList[0]["nick"].ValueString);
            Assert.Equal(answers[0], answers[1]);
            Assert.Equal(asked + 1, fx.Site.OfType("getfriend").Count);
            // After befriend, the next getfriend reaches the site again, so befriend must drop the
            // cached list.
            fx.Ask("{\"type\":\"befriend\",\"dytid\":8}", "{\"type\":\"getfriend\"}");
            Assert.Equal(asked + 2, fx.Site.OfType("getfriend").Count);

            // getuser for dytid 7 is answered from the cached friend list without a getuserinfo
            // call. The avatar arrives in the background, hence the wait.
            CLSHashtable user = new CLSHashtable().initWithNSString(answers[2]);
            Assert.True(user["Succeed"].ValueBool);
            Assert.Equal(70, user["uid"].ValueInt);
            Assert.True(user["sex"].ValueBool);
            Assert.Empty(fx.Site.OfType("getuserinfo"));
            Assert.True(WaitFor(() => IIPlus.Instance.GetImg(7) != null));
        }

        [Fact]
        public void SendMailAnswersTheSitesReply()
        {
            fx.AskOne("{\"type\":\"validate\",\"dytid\":5,\"token\":\"good\"}");
            // Non-ASCII text plus & and = checks that the content reaches the site intact as a
            // single query value.
            CLSHashtable sent = fx.AskOne("{\"type\":\"sendmail\",\"dytid\":7,\"content\":\"你好 a&b=c\"}");

            Assert.True(sent["Succeed"].ValueBool);
            Assert.Equal("sent", sent["Message"].ValueString);
            // FindLast picks this test's request out of those other tests sent.
            NameValueCollection q = fx.Site.OfType("sendmail").FindLast(x => x["content"] == "你好 a&b=c");
            Assert.NotNull(q);
            Assert.Equal("7", q["dytid"]);
            Assert.Equal("LK", q["lkey"]);
        }

        [Fact]
        public void BadRequestsGetFailuresAndTheServerGoesOn()
        {
            // An unknown type and a line that is not a table each get a failure answer. The valid
            // request after them on the same connection still succeeds.
            string[] answers = fx.Ask("{\"type\":\"nosuchcall\"}", "not a table", "{\"type\":\"validate\",\"dytid\":5,\"token\":\"good\"}");

            CLSHashtable unknown = new CLSHashtable().initWithNSString(answers[0]);
            Assert.False(unknown["Succeed"].ValueBool);
            Assert.Contains("nosuchcall", unknown["Message"].ValueString);
            Assert.False(new CLSHashtable().initWithNSString(answers[1])["Succeed"].ValueBool);
            Assert.True(new CLSHashtable().initWithNSString(answers[2])["Succeed"].ValueBool);
        }

        [Fact]
        public void FailedValidateAnswersTheFailure()
        {
            CLSHashtable wrong = fx.AskOne("{\"type\":\"validate\",\"dytid\":5,\"token\":\"bad\"}");
            Assert.False(wrong["Succeed"].ValueBool);
            Assert.Equal("wrong code", wrong["Message"].ValueString);
            // A failed validate leaves no key behind, even if an earlier test had logged in.
            Assert.Null(IIPlus.Instance.lkey);

            // A reply that is not a table raises Error, which the answer reports.
            CLSHashtable broken = fx.AskOne("{\"type\":\"validate\",\"dytid\":5,\"token\":\"broken\"}");
            Assert.False(broken["Succeed"].ValueBool);
            // Code -1 marks the exception case, unlike the site-reported failure above, which
            // carried Code 2.
            Assert.Equal(-1, broken["Code"].ValueInt);
            Assert.NotEqual("", broken["Message"].ValueString);
        }

        [Fact]
        public void ErrorStatusReplyIsAnswered()
        {
            fx.AskOne("{\"type\":\"validate\",\"dytid\":5,\"token\":\"good\"}");
            // The site answers with status 500 and a table body, and the body's Succeed, Code and
            // Message still come through.
            CLSHashtable fate = fx.AskOne("{\"type\":\"getfate\"}");

            Assert.False(fate["Succeed"].ValueBool);
            Assert.Equal(3, fate["Code"].ValueInt);
            Assert.Equal("busy", fate["Message"].ValueString);
        }

        [Fact]
        public void ExecGetAfterExecPostSendsAGet()
        {
            CLSIfaceURS urs = new CLSIfaceURS().initWithConfig(fx.Site.Url + "/secret/ForIIPlus.aspx", "g", "p");
            // Exec runs first, so the GET check below covers whatever request method Exec used
            // before.
            urs.Exec("type", "befriend");
            urs.Func_CheckPass("1.2.3.4", true, "acct", "pw");

            // Reading both lists under the Queries lock keeps the last query and the last method
            // from the same request.
            lock (fx.Site.Queries)
            {
                Assert.Equal("checkpass", fx.Site.Queries[fx.Site.Queries.Count - 1]["act"]);
                Assert.Equal("GET", fx.Site.Methods[fx.Site.Methods.Count - 1]);
            }
        }

        [Fact]
        public void ExecRequestSendsEncodedValuesAndReadsTheReply()
        {
            // The int 7 must reach the site as "7", and the content with spaces, & and = must
            // arrive unchanged.
            Hashtable values = new Hashtable { { "type", "sendmail" }, { "content", "a b&c=d 好" }, { "dytid", 7 } };
            CLSHashtable reply = new HtmlCodeHelper().ExecRequest(values, fx.Site.Url + "/secret/ForIIPlus.aspx", false);

            Assert.Equal("sent", reply["Message"].ValueString);
            Assert.NotNull(fx.Site.OfType("sendmail").FindLast(x => x["content"] == "a b&c=d 好" && x["dytid"] == "7"));
            // The site answers this path with "not found", which is not a table, so ExecRequest
            // throws.
            Assert.ThrowsAny<Exception>(() => new HtmlCodeHelper().ExecRequest(new Hashtable(), fx.Site.Url + "/nothere", false));
        }

        [Fact]
        public void SendMailWindowSendsTheTypedText()
        {
            // The login and friend list come first, and the wait for avatar 7 lets the image
            // arrive before the window opens.
            fx.Ask("{\"type\":\"validate\",\"dytid\":5,\"token\":\"good\"}", "{\"type\":\"getfriend\"}");
            Assert.True(WaitFor(() => IIPlus.Instance.GetImg(7) != null));
            Assert.True(fx.AskOne("{\"type\":\"showsendmail\",\"dytid\":7}")["Succeed"].ValueBool);

            Form form = null;
            // The window for dytid 7 is named a7, and its handle must exist before Invoke can be
            // used on it.
            Assert.True(WaitFor(() => (form = FindForm("a7")) != null && form.IsHandleCreated));
            // The avatar that arrived before the window opened is shown once the window has loaded.
            Assert.True(WaitFor(() => (bool)form.Invoke(new Func<bool>(() => ((PictureBox)form.Controls.Find("pic_avatar", true)[0]).Image != null))));
            // Typing and clicking run on the window's own thread through Invoke. Invoke returns
            // after the click ran, so the request is already in the log below.
            form.Invoke(new MethodInvoker(delegate
            {
                form.Controls.Find("txt_content", true)[0].Text = "typed 文字";
                ((Button)form.Controls.Find("btn_send", true)[0]).PerformClick();
            }));

            Assert.NotNull(fx.Site.OfType("sendmail").FindLast(x => x["content"] == "typed 文字" && x["dytid"] == "7"));
            // Sending closes the window; the dispose call clears anything left open for later
            // tests.
            Assert.True(WaitFor(() => FindForm("a7") == null));
            fx.Ask("{\"type\":\"dispose\"}");
        }

        [Fact]
        public void DisposeAfterTheMailListClosesEveryWindow()
        {
            fx.AskOne("{\"type\":\"validate\",\"dytid\":5,\"token\":\"good\"}");
            Assert.True(fx.AskOne("{\"type\":\"showtip\",\"icontype\":0,\"msg\":\"x\"}")["Succeed"].ValueBool);
            Assert.True(WaitFor(() => Drawn("tipform")));
            // Asked twice before its thread has made it, the mail list still opens once.
            foreach (string answer in fx.Ask("{\"type\":\"showmail\"}", "{\"type\":\"showmail\"}"))
                Assert.True(new CLSHashtable().initWithNSString(answer)["Succeed"].ValueBool, answer);
            Assert.True(WaitFor(() => Drawn("showmail")));
            Assert.Single(Application.OpenForms.Cast<Form>(), f => f.Name == "showmail");

            // Asked from a task with a timeout, so a dispose that blocks on a window thread fails
            // the test instead of hanging it.
            Task<string[]> dispose = Task.Run(() => fx.Ask("{\"type\":\"dispose\"}"));
            Assert.True(dispose.Wait(5000), "dispose was not answered");
            Assert.True(WaitFor(() => Application.OpenForms.Count == 0));

            // The closed tip window is forgotten, so the next tip opens a new one, and a dispose
            // right after it closes it.
            foreach (string answer in fx.Ask("{\"type\":\"showtip\",\"icontype\":1,\"msg\":\"y\"}", "{\"type\":\"dispose\"}"))
                Assert.True(new CLSHashtable().initWithNSString(answer)["Succeed"].ValueBool, answer);
            Assert.True(WaitFor(() => Application.OpenForms.Count == 0));
        }

        [Fact]
        public void ApplicationExitClosesTheMailList()
        {
            fx.AskOne("{\"type\":\"validate\",\"dytid\":5,\"token\":\"good\"}");
            Assert.True(fx.AskOne("{\"type\":\"showmail\"}")["Succeed"].ValueBool);
            Assert.True(WaitFor(() => Drawn("showmail")));

            Form form = FindForm("showmail");
            // Exit is invoked on the mail list's own thread, and every open form, not just that
            // one, must close.
            form.Invoke(new MethodInvoker(Application.Exit));
            Assert.True(WaitFor(() => Application.OpenForms.Count == 0));
        }

        [Fact]
        public void ResizableFormShowsResizeCursorsOnlyOnItsEdges()
        {
            using (CustomForm form = new CustomForm { IsResizable = true })
            {
                // OnMouseMove is protected, so it is reached through reflection with made-up
                // coordinates, and the cursor is read back after each move.
                MethodInfo move = typeof(CustomForm).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
                Func<int, int, Cursor> at = (x, y) =>
                {
                    move.Invoke(form, new object[] { new MouseEventArgs(MouseButtons.None, 0, x, y, 0) });
                    return form.Cursor;
                };
                // Points 2 pixels inside the left edge, the bottom edge and the bottom-right
                // corner give the matching resize cursors. Points at y 30 and in the middle keep
                // the default one.
                Assert.Equal(Cursors.SizeWE, at(2, 150));
                Assert.Equal(Cursors.SizeNS, at(200, form.Height - 2));
                Assert.Equal(Cursors.SizeNWSE, at(form.Width - 2, form.Height - 2));
                Assert.Equal(Cursors.Default, at(200, 30));
                Assert.Equal(Cursors.Default, at(200, 150));
            }
        }

        /// <summary>
        /// Draws the window on its own thread, so no two window threads draw at the same moment.
        /// </summary>
        private static bool Drawn(string name)
        {
            Form form = FindForm(name);
            if (form == null || !form.IsHandleCreated) return false;
            // Invoke blocks until Update has painted, so true means the window has been drawn at
            // least once.
            form.Invoke(new MethodInvoker(form.Update));
            return true;
        }

        private static Form FindForm(string name)
        {
            foreach (Form f in Application.OpenForms)
                if (f.Name == name) return f;
            return null;
        }
    }

    public class BkImageTests
    {
        [Fact]
        public void NineSlicedDrawKeepsCornersAndStretchesTheRest()
        {
            // A 30×30 source: blue, a red 5×6 block top-left and a lime 7×8 block bottom-right.
            Bitmap src = new Bitmap(30, 30);
            using (Graphics g = Graphics.FromImage(src))
            {
                g.Clear(Color.Blue);
                g.FillRectangle(Brushes.Red, 0, 0, 5, 6);
                g.FillRectangle(Brushes.Lime, 23, 22, 7, 8);
            }
            // Read against the red and lime blocks, the four numbers act as left 5, right 7, top 6
            // and bottom 8.
            BkImage bk = new BkImage(src, new Rectangle(0, 0, 30, 30), 5, 7, 6, 8);
            Bitmap dst = new Bitmap(100, 80);
            using (Graphics g = Graphics.FromImage(dst))
                bk.Draw(g, new Rectangle(300, 200, 100, 80));

            // Corners keep their pixels; the stretched parts may blend a little at their seams.
            Assert.Equal(Color.Red.ToArgb(), dst.GetPixel(4, 5).ToArgb());
            // 93,72 is the first pixel of the bottom-right corner: 100−7 and 80−8.
            Assert.Equal(Color.Lime.ToArgb(), dst.GetPixel(93, 72).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), dst.GetPixel(99, 79).ToArgb());
            // Points on an edge, a side, the centre, near a corner, and (6,7) just past both
            // top-left insets must all stay blue after stretching.
            foreach (Point p in new[] { new Point(50, 2), new Point(2, 40), new Point(50, 40), new Point(90, 70), new Point(6, 7) })
            {
                Color c = dst.GetPixel(p.X, p.Y);
                Assert.True(c.B > 200 && c.R < 60 && c.G < 60 && c.A == 255, p + " " + c);
            }
        }
    }
}
