/*
 * GET endpoint that returns production data for the board that entered an oven at a given time. It
 * first finds the board's PWI record, then uses that record's VPID and BoardIndex to load the VP
 * header. It sets up user settings, builds the return VP data and parses it into ProductionData.
 * Errors and result building follow the same pattern as the PWI endpoint, with a
 * ProductionDataMessage as the envelope.
 */
using GARDANIX.Web.Controllers.MES.JsonClass;
using GARDANIX.Web.Models.Business;
using GARDANIXDataStructure;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;

namespace GARDANIX.Web.Controllers.MES
{
    /// <summary>
    /// VP Creation Result
    /// 
    /// "http://localhost/api/ProductionData?product=SampleProduct&ovenID=OVEN1&dateTime=20180514165219335"
    /// </summary>
    [AllowAnonymous]
    [Route("api/ProductionData")]
    public class ProductionDataController : MESBaseApiController
    {
        public ProductionDataController()
        {
            MessageName = "PITRD.ReflowInspection.SendProductionData";
        }

        /// <summary>
        /// Web API - Returns the production data of the board that entered the oven at the given time.
        /// </summary>
        public async Task<Message> Get(string product, string ovenID, string dateTime)
        {
            try
            {
                using (VirtualProfileSupportMESModel vpModel = new VirtualProfileSupportMESModel())
                {
                    DateTime time = ConvertStringToDateTime(dateTime);

                    // This lookup only finds the VP ID and board index needed for the VP data
                    // query; the PWI value itself is not returned.
                    var pwiOfBoard = await vpModel.GetPWIOfBoard(product, ovenID, time);

                    if (pwiOfBoard != null)
                    {
                        // The VP is looked up by its ID as a string, together with the board's
                        // index within that VP.
                        VPDataHeaderStruct stVPDataHeaderStruct = vpModel.GetVPData(pwiOfBoard.VPID.ToString(), pwiOfBoard.BoardIndex);

                        // User settings are set up for the request identity's name before
                        // CreateReturnVPData builds the data.
                        vpModel.InitUserSetting(User.Identity.Name);

                        object vpData = vpModel.CreateReturnVPData(stVPDataHeaderStruct);

                        // Parsing failures inside ProductionData, such as a missing key or an
                        // empty board list, fall into the catch blocks below.
                        this.returnObject = new ProductionData(vpData);
                    }
                }

            }
            catch (GARDANIXException ke)
            {
                returnMessage = CreateError(ke);
            }
            catch (Exception e)
            {
                returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
            }

            // Runs on every path, so failures still return a message whose body keeps the default
            // failure status unless it is overwritten later.
            return CreateResult();
        }

        /// <summary>
        /// The cast needs returnObject to be a ProductionData or null; any other type throws
        /// InvalidCastException.
        /// </summary>
        protected override Message CreateResult()
        {
            message = new ProductionDataMessage();

            ((ProductionDataMsgBody)message.MsgBody).ProductionData = (ProductionData)this.returnObject;

            return base.CreateResult();
        }
    }

    #region Response Message
    public class ProductionDataMessage : Message
    {
        public ProductionDataMessage() : base()
        {
            this.MsgBody = new ProductionDataMsgBody();
        }
    }

    public class ProductionDataMsgBody : MsgBody
    {
        [JsonProperty("productionData")]
        public ProductionData ProductionData { get; set; }

        public ProductionDataMsgBody() : base()
        {
            // The payload stays null until the controller's CreateResult assigns it.
            ProductionData = null;
        }
    }
    #endregion
}
