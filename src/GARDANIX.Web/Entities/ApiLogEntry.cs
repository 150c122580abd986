/*
 * Holds the details of one API request as plain strings: the user, the client IP address, the HTTP
 * method, the URI and the time.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http.Filters;

using Newtonsoft.Json;

namespace GARDANIX.Web.Entities
{
    public class ApiLogEntry
    {
        public string User { get; set; }
        public string RequestIpAddress { get; set; }
        public string HttpMethod { get; set; }
        public string RequestUri { get; set; }
        public string RequestTime { get; set; }
    }
}
