using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace GARDANIX.Web.Models
{
    /// <summary>
    /// Stores each uploaded file of a multipart request in the root folder under the name the client gave it
    /// (without any folder part), so that the file keeps its extension.
    /// </summary>
    public class MyStreamProvider : MultipartFormDataStreamProvider
    {
        public MyStreamProvider(string rootPath)
            : base(rootPath)
        {
        }

        public override string GetLocalFileName(HttpContentHeaders headers)
        {
            string fileName = headers.ContentDisposition == null ? null : headers.ContentDisposition.FileName;
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return base.GetLocalFileName(headers);
            }
            return Path.GetFileName(fileName.Trim('"').Replace('\\', '/'));
        }
    }
}
