/*
 * Logs incoming Web API calls before passing them down the HTTP message handler pipeline. The
 * constructor creates the log folder under the application base directory. For each request whose
 * path contains "/api/", SendAsync builds an ApiLogEntry from the current ASP.NET context and
 * appends it as JSON to a file named after the user. Any exception raised while logging is
 * swallowed, so the request is always forwarded to the inner handler.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;
using System.Web.Mvc;
using System.Web.Http.Filters;
using GARDANIX.Web.Entities;
using Newtonsoft.Json;
using GARDANIXFileIO.Log;

namespace GARDANIX.Web.Controllers
{
    public class ApiLogHandler : DelegatingHandler
    {
        public ApiLogHandler()
        {
            // The folder is created once, when the handler is built, so per-request writes can
            // assume it exists.
            string fullPath = AppDomain.CurrentDomain.BaseDirectory + @"/Log/HttpResponse";
            
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
        }
        

        protected override async Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                // Only API traffic is logged; a path like "/home/index" skips logging but is still
                // forwarded below.
                if (null != request && request.RequestUri.LocalPath.Contains("/api/"))
                {
                    HttpContext webContext = HttpContext.Current;

                    ApiLogEntry entry = null;
                    if (null != webContext)
                    {
                        entry = new ApiLogEntry
                        {
                            User = webContext.User.Identity.Name,
                            HttpMethod = webContext.Request.HttpMethod,
                            RequestIpAddress = webContext.Request.UserHostAddress,
                            RequestTime = System.DateTime.Now.ToString(),

                            RequestUri = request.RequestUri.ToString()
                        };
                    }
                    // One log file per user name, so an unauthenticated call with an empty name
                    // ends up in /Log/HttpResponse/Anonymous.log.
                    string format = @"/Log/HttpResponse/{0}.log";
                    if (string.IsNullOrEmpty(entry.User))
                    {
                        entry.User = "Anonymous";
                    }
                    format = string.Format(format, entry.User);

                    LogFile.WriteLog(JsonConvert.SerializeObject(entry), AppDomain.CurrentDomain.BaseDirectory + format);
                }
            }
            catch
            {
            }
            // Forwarding happens outside the try block, so a logging failure never blocks or
            // alters the response.
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
