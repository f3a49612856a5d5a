// Stand-in for SharePoint's web front end: serves the stand-in site (SitePage) on 127.0.0.1 at the
// port given as its argument, through Mono's ASP.NET, one request at a time.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace SharePointStandIn
{
    public class Host : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", AppDomain.CurrentDomain.BaseDirectory);
            host.Serve(int.Parse(args[0]));
        }

        public void Serve(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("The site is served on http://127.0.0.1:" + port + "/");
            while (true)
            {
                ListenerWorkerRequest request = new ListenerWorkerRequest(listener.GetContext());
                HttpRuntime.ProcessRequest(request);
                request.Done.WaitOne();
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    // Hands one request of the listener to ASP.NET, and ASP.NET's response back to the listener.
    internal class ListenerWorkerRequest : SimpleWorkerRequest
    {
        public ManualResetEvent Done = new ManualResetEvent(false);
        private HttpListenerContext context;
        private byte[] body;

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
            using (MemoryStream stream = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(stream);
                this.body = stream.ToArray();
            }
        }

        public override string GetHttpVerbName()
        {
            return this.context.Request.HttpMethod;
        }

        // The whole path names the page: the site has no path info.
        public override string GetFilePath()
        {
            return this.context.Request.Url.AbsolutePath;
        }

        public override string GetPathInfo()
        {
            return "";
        }

        public override string GetServerName()
        {
            return this.context.Request.Url.Host;
        }

        public override int GetLocalPort()
        {
            return this.context.Request.Url.Port;
        }

        /// <summary>
        /// SimpleWorkerRequest by itself passes no request headers to ASP.NET; this override and
        /// the next one pass on the listener's headers, so ASP.NET sees, for example, the content
        /// type of a posted form.
        /// </summary>
        public override string GetKnownRequestHeader(int index)
        {
            return this.context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return this.context.Request.Headers[name];
        }

        /// <summary>
        /// SimpleWorkerRequest by itself hands ASP.NET no entity body; this override and the next
        /// one give the whole body read in the constructor, so posted forms and postbacks reach the
        /// page.
        /// </summary>
        public override byte[] GetPreloadedEntityBody()
        {
            return this.body;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            this.context.Response.StatusCode = statusCode;
            this.context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            this.SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // The listener writes the length and the transfer encoding of the response itself.
            if (name == "Content-Type")
            {
                this.context.Response.ContentType = value;
            }
            else if (name == "Location")
            {
                this.context.Response.RedirectLocation = value;
            }
            else if (name != "Content-Length" && name != "Transfer-Encoding" && name != "Connection" && name != "Keep-Alive")
            {
                this.context.Response.AppendHeader(name, value);
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            this.context.Response.OutputStream.Write(data, 0, length);
        }

        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest()
        {
            this.context.Response.Close();
            this.Done.Set();
        }
    }
}
