/*
 * Hosts the real site in a new ASP.NET application domain, so each request runs the whole
 * pipeline. The constructor builds a temporary application folder holding the site's config,
 * Global.asax, views and data files, plus every file of the test build in bin. It then creates a
 * Host inside that folder's domain. Host is reached through a remoting proxy, so Send and Run
 * cross into the site's domain, and Response is serializable so it can cross back. Request adapts
 * a method, path, body and header strings to the worker request that the runtime reads, and
 * records the status and raw bytes. Dispose unloads the site's domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Newtonsoft.Json.Linq;

namespace GARDANIX.Web.Tests
{
    /// <summary>
    /// The site itself (src/Web.config and src/Global.asax) hosted by ASP.NET in this process, in a new application
    /// folder whose bin is this test build: requests go through the whole pipeline, from Application_Start on.
    /// </summary>
    public class SiteHost : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form gives each instance its own folder under the temp path.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "gardanix-site-" + Guid.NewGuid().ToString("N"));
        private readonly Host host;

        public SiteHost()
        {
            // Starting from the test output folder, this climbs one directory at a time until the
            // folder holds src/Global.asax.
            var src = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(src, "src", "Global.asax")))
            {
                src = Path.GetDirectoryName(src.TrimEnd(Path.DirectorySeparatorChar));
            }
            Directory.CreateDirectory(Path.Combine(Root, "App_Data"));
            Directory.CreateDirectory(Path.Combine(Root, "bin"));
            Directory.CreateDirectory(Path.Combine(Root, "Log"));
            // Each needed file is copied from src to the same relative path under Root.
            File.Copy(Path.Combine(src, "src", "Log", "Language.kiccfg"), Path.Combine(Root, "Log", "Language.kiccfg"));
            Directory.CreateDirectory(Path.Combine(Root, "Translations"));
            File.Copy(Path.Combine(src, "src", "Translations", "lang-en-US.json"), Path.Combine(Root, "Translations", "lang-en-US.json"));
            Directory.CreateDirectory(Path.Combine(Root, "App_Data", "DataFile"));
            File.Copy(Path.Combine(src, "src", "App_Data", "DataFile", "Solder Paste Specs for GARDANIX 2000.txt"), Path.Combine(Root, "App_Data", "DataFile", "Solder Paste Specs for GARDANIX 2000.txt"));
            File.Copy(Path.Combine(src, "src", "App_Data", "DataFile", "ProcessSpecName-en-US.txt"), Path.Combine(Root, "App_Data", "DataFile", "ProcessSpecName-en-US.txt"));
            foreach (var file in new[] { "Web.config", "Global.asax" })
            {
                File.Copy(Path.Combine(src, "src", file), Path.Combine(Root, file));
            }
            foreach (var view in Directory.GetFiles(Path.Combine(src, "src", "Views"), "*", SearchOption.AllDirectories))
            {
                // Cutting off the src path and its separator leaves each view's path relative to
                // src, which is then placed under Root.
                var target = Path.Combine(Root, view.Substring(Path.Combine(src, "src").Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(view, target);
            }
            // Every file of the test output goes into bin, so the site loads the same assemblies,
            // including this one, which the Host type needs there.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(Root, "bin", Path.GetFileName(file)));
            }
            // This creates the new domain for virtual path "/" at Root and returns a proxy to the
            // Host created inside it.
            host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Root);
        }

        public Response Send(string method, string path, string body = null, params string[] headers)
        {
            return host.Send(method, path, body, headers);
        }

        /// <summary>The header that signs a request in as the seeded admin.</summary>
        public string SignIn()
        {
            // Signs in with the password grant through the webApp client and returns only the
            // header line built from the access token.
            return "Authorization: Bearer " + (string)JObject.Parse(Send("POST", "/token", "grant_type=password&username=admin&password=" + Uri.EscapeDataString("<default-admin-password>") + "&client_id=webApp",
                "Content-Type: application/x-www-form-urlencoded").Body)["access_token"];
        }

        /// <summary>Runs a static method in the site's application domain, for example to write into the site's database as its own code does.</summary>
        public void Run(CrossAppDomainDelegate action)
        {
            // A CrossAppDomainDelegate must point at a static method, so the action can only use
            // the site domain's statics.
            host.Run(action);
        }

        public void Dispose()
        {
            host.Stop();
        }

        [Serializable]
        public class Response
        {
            /// <summary>
            /// Body is what the base request wrote to the text output, and Bytes holds the raw
            /// response bytes, which compressed responses need.
            /// </summary>
            public int Status;
            public string Body;
            public byte[] Bytes;
        }

        public class Host : MarshalByRefObject
        {
            public Response Send(string method, string path, string body, string[] headers)
            {
                // Each call gets its own writer and Request, and the Response is read from them
                // after ProcessRequest returns.
                var output = new StringWriter();
                var request = new Request(method, path, body, headers, output);
                HttpRuntime.ProcessRequest(request);
                return new Response { Status = request.Status, Body = output.ToString(), Bytes = request.Bytes.ToArray() };
            }

            public void Run(CrossAppDomainDelegate action)
            {
                action();
            }

            public void Stop()
            {
                HttpRuntime.UnloadAppDomain();
            }

            /// <summary>
            /// Returning null gives the proxy no lease, so it stays usable for the whole run
            /// instead of expiring between requests.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly string method;
            private readonly byte[] body;
            private readonly Dictionary<string, string> headers;
            public int Status;
            public readonly MemoryStream Bytes = new MemoryStream();

            public Request(string method, string path, string body, string[] headers, TextWriter output)
                : base(path.Split('?')[0].TrimStart('/'), path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "", output)
            {
                this.method = method;
                // A null body is sent as zero bytes of UTF-8.
                this.body = Encoding.UTF8.GetBytes(body ?? "");
                // Each header splits at its first colon only, and names are compared ignoring
                // case. The same header name given twice makes ToDictionary throw.
                this.headers = headers.Select(h => h.Split(new[] { ':' }, 2)).ToDictionary(h => h[0].Trim(), h => h[1].Trim(), StringComparer.OrdinalIgnoreCase);
                // JSON is the default type only for requests that have a body. Content-Length is
                // always set, to 0 when there is no body.
                if (body != null && !this.headers.ContainsKey("Content-Type"))
                {
                    this.headers["Content-Type"] = "application/json";
                }
                this.headers["Content-Length"] = this.body.Length.ToString();
            }

            public override string GetHttpVerbName() { return method; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override int GetPreloadedEntityBodyLength() { return body.Length; }
            public override int GetTotalEntityBodyLength() { return body.Length; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            /// <summary>
            /// Each chunk is copied into Bytes before the base class handles it.
            /// </summary>
            public override void SendResponseFromMemory(byte[] data, int length) { Bytes.Write(data, 0, length); base.SendResponseFromMemory(data, length); }
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; base.SendStatus(statusCode, statusDescription); }

            public override string GetKnownRequestHeader(int index)
            {
                string value;
                // Headers the runtime knows by index are looked up by their standard name, and
                // anything missing falls back to the base value.
                return headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : base.GetKnownRequestHeader(index);
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                // Only headers with no known index are reported as unknown, so no header is
                // returned twice.
                return headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
            }
        }
    }
}
