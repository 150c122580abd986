/*
 * GET endpoint that returns the PWI of the board that entered an oven at a given time. It parses
 * the time string, queries the model, wraps any record found in a PWIOfBoard, and turns exceptions
 * into an error message. CreateResult always runs afterwards: it swaps in a PWIOfBoardMessage,
 * attaches returnObject as the payload, and hands off to the base class.
 */
using GARDANIX.Web.Controllers.MES.JsonClass;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility;
using GARDANIXDataStructure;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;

namespace GARDANIX.Web.Controllers.MES
{
    /// <summary>
    /// PWI of the passed board
    /// 
    /// "http://localhost/api/PWIOfBoard?product=SampleProduct&ovenID=OVEN1&dateTime=20180514165219335"
    /// </summary>
    [AllowAnonymous]
    [Route("api/PWIOfBoard")]
    public class PWIOfBoardController : MESBaseApiController
    {
        /// <summary>
        /// Names the MES message this endpoint produces.
        /// </summary>
        public PWIOfBoardController()
        {
            MessageName = "PITRD.ReflowInspection.SendPWI";
        }

        /// <summary>
        /// Web API - Returns the PWI of the board that entered the oven at the given time.
        /// </summary>
        public async Task<Message> Get(string product, string ovenID, string dateTime)
        {
            try
            {
                // The using block disposes the model after the lookup, even when an exception
                // leaves the block.
                using (VirtualProfileSupportMESModel vpModel = new VirtualProfileSupportMESModel())
                {
                    DateTime time = ConvertStringToDateTime(dateTime);

                    var pwiOfBoard = await vpModel.GetPWIOfBoard(product, ovenID, time);

                    // When no record matches, returnObject is not assigned here.
                    if(pwiOfBoard != null)
                    {
                        this.returnObject = new PWIOfBoard(pwiOfBoard);
                    }
                }

            }
            catch (GARDANIXException ke)
            {
                // Domain exceptions get their own CreateError overload. Other exceptions also pass
                // the current method, for context.
                returnMessage = CreateError(ke);
            }
            catch (Exception e)
            {
                returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
            }

            // Runs after both success and failure, so a caught error still produces a message.
            return CreateResult();
        }

        /// <summary>
        /// Replaces message with the endpoint subtype before the base class finishes it. The cast
        /// needs returnObject to be a PWIOfBoard or null; any other type throws
        /// InvalidCastException.
        /// </summary>
        protected override Message CreateResult()
        {
            message = new PWIOfBoardMessage();

            ((PWIOfBoardMsgBody)message.MsgBody).PWIOfBoard = (PWIOfBoard)this.returnObject;

            return base.CreateResult();
        }
    }

    #region Response Message
    public class PWIOfBoardMessage : Message
    {
        public PWIOfBoardMessage() : base()
        {
            this.MsgBody = new PWIOfBoardMsgBody();
        }
    }

    public class PWIOfBoardMsgBody : MsgBody
    {
        [JsonProperty("pwiOfBoard")]
        public PWIOfBoard PWIOfBoard { get; set; }

        public PWIOfBoardMsgBody() : base()
        {
            // The payload stays null until the controller's CreateResult assigns it.
            PWIOfBoard = null;
        }
    }
    #endregion
}
