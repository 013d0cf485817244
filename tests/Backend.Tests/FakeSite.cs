using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Backend.Tests
{
    /// <summary>
    /// A small HTTP listener on a free loopback port, in place of the site: it keeps the query and
    /// method of each request and answers with what reply gives for its path and query (a string is
    /// sent as UTF-8, a byte array as it is, a status and string pair with that status).
    /// </summary>
    public sealed class FakeSite : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<string, NameValueCollection, object> reply;
        public readonly List<NameValueCollection> Queries = new List<NameValueCollection>();
        public readonly List<string> Methods = new List<string>();
        public readonly string Url;

        public FakeSite(Func<string, NameValueCollection, object> reply)
        {
            this.reply = reply;
            Url = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The queries received so far whose "type" is the one given.
        /// </summary>
        public List<NameValueCollection> OfType(string type)
        {
            lock (Queries) return Queries.FindAll(q => q["type"] == type);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                NameValueCollection query = ctx.Request.QueryString;
                lock (Queries)
                {
                    Queries.Add(query);
                    Methods.Add(ctx.Request.HttpMethod);
                }
                object answer = reply(ctx.Request.Url.AbsolutePath, query);
                if (answer is KeyValuePair<int, string>)
                {
                    ctx.Response.StatusCode = ((KeyValuePair<int, string>)answer).Key;
                    answer = ((KeyValuePair<int, string>)answer).Value;
                }
                byte[] body = answer as byte[] ?? Encoding.UTF8.GetBytes(answer.ToString());
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
