// Stand-in for the site's web service (stubs/IIPlusSite): the host program. It listens on
// 127.0.0.1 only (port:8090 by default) and hands each GET request to the ASP.NET runtime, whose
// site root is the folder above bin/, where the pages lie.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using inc.BaseClass;
using incbase;

namespace IIPlusSite
{
    public class SiteMain : MainClass
    {
        public SiteMain(string[] args) : base(args) { }

        public static void Main(string[] args)
        {
            new SiteMain(args).Main();
        }

        public override void Main()
        {
            LogToFile = false;
            int port = FuncClassBase.Convert_Int32(Lib_GetArg("port"));
            if (port <= 0) port = 8090;
            string root = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            SiteHost host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            log("IIPlusSite listening on http://127.0.0.1:{0}/, site root {1}", port, root);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Uri url = ctx.Request.Url;
                int status;
                string type;
                byte[] body = host.Process(url.AbsolutePath, url.Query.TrimStart('?'), port, out status, out type);
                log("{0} {1} {2}", status, ctx.Request.HttpMethod, url.PathAndQuery);
                ctx.Response.StatusCode = status;
                if (type != null) ctx.Response.ContentType = type;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
    }

    /// <summary>
    /// Lives in the ASP.NET application domain: runs one request there and gives back its answer.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public byte[] Process(string path, string query, int port, out int status, out string type)
        {
            // Static files: the users' photos.
            if (path.EndsWith(".png"))
            {
                string file = HttpRuntime.AppDomainAppPath + path.TrimStart('/');
                status = File.Exists(file) ? 200 : 404;
                type = "image/png";
                return status == 200 ? File.ReadAllBytes(file) : new byte[0];
            }
            StringWriter output = new StringWriter();
            SiteRequest request = new SiteRequest(path, query, output, port);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            status = request.Status;
            type = request.ContentType;
            return Encoding.UTF8.GetBytes(output.ToString());
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// A GET request for a page anywhere under the site root (Mono's SimpleWorkerRequest takes only
    /// pages at the root), at the host's own address.
    /// </summary>
    public class SiteRequest : SimpleWorkerRequest
    {
        private readonly string path;
        private readonly int port;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public int Status = 200;
        public string ContentType;

        public SiteRequest(string path, string query, TextWriter output, int port) : base("", query, output)
        {
            this.path = path;
            this.port = port;
        }

        public override string GetUriPath() { return path; }
        public override string GetFilePath() { return path; }
        public override string GetPathInfo() { return ""; }
        public override string GetFilePathTranslated() { return HttpRuntime.AppDomainAppPath + path.TrimStart('/'); }
        public override string GetServerName() { return "127.0.0.1"; }
        public override int GetLocalPort() { return port; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentType) ContentType = value;
        }

        public override void EndOfRequest()
        {
            base.EndOfRequest();
            Done.Set();
        }
    }
}
