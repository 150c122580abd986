/*
 * Receives a multipart upload of PDF files into a temporary folder under the application base
 * directory and returns the saved file's name. Before saving, PDFs in that folder and its
 * subfolders last written 60 or more seconds earlier are deleted, so earlier uploads are kept only
 * briefly. Errors become a JSON error body sent back as 400 through CreateActionResult.
 */
using GARDANIX.Web.Models;
using GARDANIX.Web.Models.Business.VTOperation.Remote;
using GARDANIX.Web.Models.Business.VTOperation.Remote.DataStruct;
using GARDANIX.Web.Models.Business.VTOperation.Results.DataStruct;
using GARDANIX.Web.Models.Logs;
using GARDANIX.Web.Models.Logs.Datastruct;
using GARDANIX.Web.Models.VTCalculation;
using GARDANIX.Web.Models.VTOperation;
using GARDANIX.Web.Models.VTOperation.Datastruct;
using GARDANIX.Web.Models.VTOperation.LocalDB;
using GARDANIX.Web.Models.VTOperation.Results;
using GARDANIX.Web.Models.VTOperation.Results.DataStruct;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceProcess;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using System.Web.Http.Routing;
using System.Reflection;
using System.Threading.Tasks;
using GARDANIXFileIO.CheckMemory;
using GARDANIX.Web.Models.VTOperation.Profile;
using GARDANIX.Web.Models.Logs.MultiView;
using GARDANIX.Web.Models.Robot;
using GARDANIX.Web.Models.VTOperation.Migration;
using LogManager = GARDANIXFileIO.Log.LogFile;

using GARDANIXFileIO.Log;

namespace GARDANIX.Web.Controllers.Taltatia
{
	[Authorize]
	[RoutePrefix("api/General")]
	public class GeneralController : BaseApiController
	{
		/// <summary>
		/// Upload Pdf File to server
		/// </summary>
		[HttpPost]
		[Authorize]
		[Route("UploadPdfFile")]
		public async Task<IHttpActionResult> UploadPdfFile()
		{
			try
			{
				if (Request.Content.IsMimeMultipartContent())
				{
					String root = AppDomain.CurrentDomain.BaseDirectory + @"/PdfViewer/tmp";
					if (!Directory.Exists(root))
					{
						Directory.CreateDirectory(root);
					}

					//Delete old pdf file
					foreach (String filePath in Directory.GetFiles(root, "*.pdf",
						SearchOption.AllDirectories))
					{
						FileInfo fi = new FileInfo(filePath);
						// Example: a file last written at 10:00:00 is deleted by any upload at or
						// after 10:01:00.
						if (DateTime.Now.AddSeconds(-60) >= fi.LastWriteTime)
						{
							fi.Delete();
						}
					}

					// Only the first file part's name is returned; a request with no file part
					// throws at FileData[0] and ends as an error reply.
					MyStreamProvider provider = new MyStreamProvider(root);
					await Request.Content.ReadAsMultipartAsync(provider);

					FileInfo pdfFile = new FileInfo(provider.FileData[0].LocalFileName);
					returnObject = new { Success = OK_TEXT, filename = pdfFile.Name };
				}
				else
				{
					// A non-multipart request goes through the general catch and comes back as a
					// 400 error.
					throw new Exception("Invalid Request!");
				}
			}
			catch (GARDANIXException ex)
			{
				returnMessage = CreateError(ex, null);
			}
			catch (Exception ex)
			{
				returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod(), null);
			}

			return CreateActionResult();

		}//UploadPdfFile
		
    }
}
