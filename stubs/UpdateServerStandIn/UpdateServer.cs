// Stand-in for the update server (not part of this product): answers Branelor.WebUpdate's update check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace UpdateServerStandIn
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that lists a fixed set of versions for every program:
    /// GET /updates/&lt;name&gt;.xml answers with the version document Branelor.WebUpdate reads,
    /// GET /files/&lt;file&gt; with a placeholder installer; anything else with 404.
    /// </summary>
    public class UpdateServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Tuple<Version, string>> versions;

        /// <summary>
        /// Creates the server.
        /// </summary>
        /// <param name="port">Port on 127.0.0.1.</param>
        /// <param name="versions">The versions to list, each with its update level (Optional, Recommended, Critical).</param>
        public UpdateServer(int port, IEnumerable<Tuple<Version, string>> versions)
        {
            this.versions = versions.ToList();
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
        }

        /// <summary>
        /// The server's base address.
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// Starts answering requests.
        /// </summary>
        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// The version document for a program.
        /// </summary>
        public string CreateVersionDocument(string software)
        {
            StringBuilder document = new StringBuilder();
            document.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            document.AppendLine("<Updates Software=\"" + SecurityElement.Escape(software) + "\">");
            foreach (Tuple<Version, string> version in versions)
            {
                document.AppendLine("  <Version Number=\"" + version.Item1 + "\" Level=\"" + version.Item2 + "\" Date=\"" + DateTime.Today.ToString("yyyy-MM-dd")
                    + "\" Download=\"../files/" + SecurityElement.Escape(software) + "_Setup_" + version.Item1 + ".exe\">Stand-in release of version " + version.Item1 + ".</Version>");
            }
            document.AppendLine("</Updates>");
            return document.ToString();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string body = null;
            string contentType = "text/xml";
            if (path.StartsWith("/updates/") && path.EndsWith(".xml"))
            {
                body = CreateVersionDocument(Uri.UnescapeDataString(path.Substring(9, path.Length - 13)));
            }
            else if (path.StartsWith("/files/"))
            {
                body = "Placeholder installer served by the update server stand-in.\n";
                contentType = "application/octet-stream";
            }
            Console.WriteLine(context.Request.HttpMethod + " " + path + (body == null ? " 404" : " 200"));

            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
