/*
 * Calls GeneralController.UploadPdfFile directly with a built request. A multipart upload is
 * stored under PdfViewer/tmp in the base directory and answers with its file name, and an older
 * PDF there is removed. A body that is not multipart is refused with BadRequest.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using GARDANIX.Web.Controllers.Taltatia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class GeneralControllerTests
    {
        [Fact]
        public async Task PdfIsStoredAndAnOlderOneRemoved()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdfViewer", "tmp");
            Directory.CreateDirectory(folder);
            var older = Path.Combine(folder, "older.pdf");
            File.WriteAllText(older, "%PDF-1.4 older");
            // Backdated two minutes, so the test expects the upload to remove it.
            File.SetLastWriteTime(older, DateTime.Now.AddMinutes(-2));
            var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4 report")), "file", "report.pdf");

            var response = await Upload(content);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("report.pdf", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["filename"]);
            Assert.Equal("%PDF-1.4 report", File.ReadAllText(Path.Combine(folder, "report.pdf")));
            Assert.False(File.Exists(older));
        }

        [Fact]
        public async Task UploadThatIsNotMultipartIsRefused()
        {
            var response = await Upload(new StringContent("{}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        /// <summary>
        /// Web API needs both Request and Configuration set on the controller to build responses.
        /// ExecuteAsync turns the returned action result into the HttpResponseMessage that the
        /// tests read.
        /// </summary>
        private static async Task<HttpResponseMessage> Upload(HttpContent content)
        {
            var controller = new GeneralController
            {
                Request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/General/UploadPdfFile") { Content = content },
                Configuration = new HttpConfiguration()
            };
            return await (await controller.UploadPdfFile()).ExecuteAsync(CancellationToken.None);
        }
    }
}
