/*
 * Returns the current status of one live oven to MES. The oven is found either by oven ID, in the
 * MyStatic live-oven manager, or by computer name and lane, in the VTARMViewerController manager.
 * A match is wrapped in a MESOvenStatus and placed in returnObject, and any exception goes to
 * returnMessage instead of escaping the action. CreateResult always runs, so an unknown oven still
 * gets an OvenStatusMessage whose latestStatus is null.
 */
using GARDANIX.Web.Controllers.MES.JsonClass;
using GARDANIX.Web.Utility;
using KICARMViewerDll;
using KICARMViewerDll.LiveOvenManager;
using GARDANIXDataStructure;
using GARDANIXUtility.SPCChart;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;

namespace GARDANIX.Web.Controllers.MES
{
    [AllowAnonymous]
    [Route("api/OvenStatus")]
    public class OvenStatusController : MESBaseApiController
    {
        public OvenStatusController()
        {
            // Copied into the envelope of every response from this controller.
            MessageName = "CALRELOR.ReflowInspection.SendOvenStatus";
        }

        public Message Get(string ovenID)
        {
            try
            {
                // The search runs over a list copied from the manager, and if several ovens share
                // an ID the first one wins.
                GARDANIXLiveOven liveOven = MyStatic.MyLiveOvenManager.GARDANIXLiveOvenList.ToList().FirstOrDefault(o => o.ovenID == ovenID);
                if (liveOven != null)
                {
                    returnObject = new MESOvenStatus(liveOven);
                }
            }
            catch (GARDANIXException gardanixEx)
            {
                // The exception is caught rather than rethrown, so the caller still receives the
                // message built by CreateResult below.
                returnMessage = CreateError(gardanixEx);
            }
            catch (Exception Ex)
            {
                returnMessage = CreateError(Ex, System.Reflection.MethodBase.GetCurrentMethod());
            }

            return CreateResult();
        }

        public Message Get(string computerName, int laneID)
        {
            try
            {
                // This overload uses a different live-oven manager from the ID lookup. A computer
                // and lane pair matches only when both values are equal.
                GARDANIXLiveOven liveOven = Taltatia.VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.ToList().FirstOrDefault(o => o.computerName == computerName && o.LaneID == laneID);
                if (liveOven != null)
                {
                    returnObject = new MESOvenStatus(liveOven);
                }
            }
            catch (GARDANIXException gardanixEx)
            {
                returnMessage = CreateError(gardanixEx);
            }
            catch (Exception Ex)
            {
                returnMessage = CreateError(Ex, System.Reflection.MethodBase.GetCurrentMethod());
            }

            return CreateResult();
        }

        /// <summary>
        /// A new message is built on each call. If returnObject is null the cast passes null
        /// through, but any other type would throw InvalidCastException.
        /// </summary>
        protected override Message CreateResult()
        {
            message = new OvenStatusMessage();
            ((OvenStatusMsgBody)message.MsgBody).OvenStatus = (MESOvenStatus)returnObject;

            return base.CreateResult();
        }
    }

    /// <summary>
    /// List form of the status message, serialized under listOfLatestStatus.
    /// </summary>
    public class OvenStatusListMessage : Message
    {
        public OvenStatusListMessage()
        {
            MsgBody = new OvenStatusListMsgBody();
        }
    }

    public class OvenStatusListMsgBody : MsgBody
    {
        [JsonProperty("listOfLatestStatus")]
        public List<MESOvenStatus> OvenStatusList { get; set; }

        public OvenStatusListMsgBody()
        {
            OvenStatusList = null;
        }
    }

    public class OvenStatusMessage : Message
    {
        public OvenStatusMessage()
        {
            MsgBody = new OvenStatusMsgBody();
        }
    }

    public class OvenStatusMsgBody : MsgBody
    {
        [JsonProperty("latestStatus")]
        public MESOvenStatus OvenStatus { get; set; }

        public OvenStatusMsgBody()
        {
            OvenStatus = null;
        }
    }
}
