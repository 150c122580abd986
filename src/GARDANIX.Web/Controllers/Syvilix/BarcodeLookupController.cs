/*
 * Answers anonymous GET requests that look up a board by exact barcode, returning a JSON body with
 * a viewer URL and a status. The URL is rebuilt from the request's own scheme, host and port plus
 * the viewer path, virtual profile ID and board index. When no board matches, or an error is
 * raised, the body falls back to an empty URL and the base class's FAIL_TEXT status.
 * BarcodeLoopReturn wraps the body under "msgBody", and BarcodeLoopReturnBody carries "url" and
 * "status".
 */
using GARDANIX.Web.Models.Business;
using System;
using System.Web;
using GARDANIXDataStructure;

using System.Web.Http;
using GARDANIX.Web.Controllers.Taltatia;
using Newtonsoft.Json;

namespace GARDANIX.Web.Controllers.Syvilix
{
    /// <summary>
    /// BarcodeLookup
    /// </summary>
    [Route("api/BarcodeLookup")]
    [AllowAnonymous]    
    public class BarcodeLookupController : BaseApiController
    {
        /// <summary>
        /// BarcodeLookup
        /// </summary>
        /// <returns></returns>
        public BarcodeLoopReturn Get(string barcode)
        {
            var rootURL = Request.RequestUri.GetLeftPart(UriPartial.Authority);

            BarcodeLoopReturn barcodeLoopReturn = new BarcodeLoopReturn();
            bool isSuccess = false;
            try
            {
                using (VirtualProfileModel virtualProfileModel = new VirtualProfileModel())
                {
                    // Only an exact barcode match counts; a null result leaves isSuccess false and
                    // leads to the failure body below.
                    BoardInfo boardInfo = virtualProfileModel.SearchVPByExactlyBarcode(barcode);

                    if (boardInfo != null)
                    {
                        barcodeLoopReturn.MsgBody = new BarcodeLoopReturnBody()
                        {
                            URL = CreateURLToViewerBoard(rootURL, boardInfo.vpID.ToString(), boardInfo.boardIndex),
                            Status = BarcodeLoopReturnBody.Success
                        };
                        isSuccess = true;
                    }
                }
            }
            catch (GARDANIXException ex)
            {
                // The value CreateError returns is not used here; the caller still receives the
                // failure body built below, not an error message.
                CreateError(ex);
            }
            catch (Exception ex)
            {
                CreateError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }

            // Covers every path that did not set isSuccess (no match, GARDANIXException or any
            // other exception) and replaces any partly set body.
            if (!isSuccess)
            {
                barcodeLoopReturn.MsgBody = new BarcodeLoopReturnBody()
                {
                    URL = "",
                    Status = FAIL_TEXT
                };
            }
            return barcodeLoopReturn;
        }

        private string CreateURLToViewerBoard(string rootUrl, string vpId, long boardIndex)
        {
            // IsShowNextBoard is always 0 in links built here.
            string path = $"/ViewVpProfile?VpID={vpId}&BoardIndex={boardIndex}&IsShowNextBoard=0";
            var url = new Uri(new Uri(rootUrl), path);

            return url.ToString();
        }
    }

    /// <summary>
    /// BarcodeLookup return object
    /// </summary>
    public class BarcodeLoopReturn
    {
        /// <summary>
        /// message body
        /// </summary>
        [JsonProperty("msgBody")]
        public BarcodeLoopReturnBody MsgBody { get; set; }

        /// <summary>
        /// Construction
        /// </summary>
        public BarcodeLoopReturn()
        {
            // The body stays null until Get assigns it, and Get always does so before returning.
            MsgBody = null;
        }
    }

    /// <summary>
    /// BarcodeLoopReturn body
    /// </summary>
    public class BarcodeLoopReturnBody
    {
        public const string Fail = "Fail";

        public const string Success = "Success";

        /// <summary>
        /// url
        /// </summary>
        [JsonProperty("url")]
        public string URL { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Construction
        /// </summary>
        public BarcodeLoopReturnBody()
        {
            // A new body starts as a failure with no URL, so only an explicit Success marks a
            // match.
            URL = "";
            Status = Fail;
        }

    }
}
