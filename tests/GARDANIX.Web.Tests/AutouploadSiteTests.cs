/*
 * Drives the auto-upload API over HTTP through the shared SiteHost. A posted upload answers at
 * once with an in-progress marker and a waiting time of 1000. The result endpoint is then polled
 * until it returns something other than that marker.
 */
using System.Diagnostics;
using System.Threading;
using GARDANIX.Web.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Site")]
    public class AutouploadSiteTests
    {
        private readonly SiteHost site;

        public AutouploadSiteTests(SiteHost site)
        {
            this.site = site;
        }

        [Fact]
        public void AnUploadIsQueuedAndItsResultComesBack()
        {
            var queued = site.Send("POST", "/api/autoUpload/UploadData", "{\"IsVPdata\":false,\"Version\":\"0.0.0.19\",\"ComputerInfor\":{\"ComputerID\":\"site-pc\",\"ComputerName\":\"Site line\"}}");
            Assert.Equal(200, queued.Status);
            var waiting = JObject.Parse(queued.Body);
            Assert.Equal((int)ResponseType.IN_PROGRESS, (int)waiting["responseType"]);
            Assert.Equal(1000, (int)waiting["waitingTime"]);

            var watch = Stopwatch.StartNew();
            var result = site.Send("POST", "/api/autoUpload/GetUploadDataResult", "{\"computerID\":\"site-pc\"}");
            // While the upload is still queued, the result body is just the IN_PROGRESS number;
            // polling every 100 ms stops after 10 seconds.
            while (result.Body == waiting["responseType"].ToString() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(100);
                result = site.Send("POST", "/api/autoUpload/GetUploadDataResult", "{\"computerID\":\"site-pc\"}");
            }
            Assert.NotEqual(waiting["responseType"].ToString(), result.Body);
        }
    }
}
