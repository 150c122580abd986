/*
 * Returns the VP process state of one live oven to MES. The oven is looked up by oven ID, or by
 * computer name and lane, in the same two live-oven managers the oven status endpoint uses. The
 * oven's fields are copied into a VPProcessStatus at request time. When VP is not running, the
 * oven's status code is replaced with VPNotEnabled.
 */
using KICARMViewerDll.LiveOvenManager;
using GARDANIXDataStructure;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using GARDANIX.Web.Utility;
using GARDANIX.Web.Controllers.Taltatia;

namespace GARDANIX.Web.Controllers.MES
{
    [AllowAnonymous]
    [Route("api/VPProcessStatus")]
    public class VPProcessStatusController : MESBaseApiController
    {
        public VPProcessStatusController()
        {
            MessageName = "CALRELOR.ReflowInspection.SendVPProcessStatus";
        }

        public Message Get(string ovenID)
        {
            try
            {
                // Copies the oven list and takes the first oven with a matching ID, so duplicate
                // IDs resolve to the earliest entry.
                GARDANIXLiveOven liveOven = MyStatic.MyLiveOvenManager.GARDANIXLiveOvenList.ToList().FirstOrDefault(o => o.ovenID == ovenID);
                if (liveOven != null)
                {
                    // Nothing is set when there is no match, so vpProcessStatus comes back null
                    // and the status is left unset.
                    returnObject = new VPProcessStatus(liveOven);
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

        public Message Get(string computerName, int laneID)
        {
            try
            {
                // Uses the VTARMViewerController manager, and both computer name and lane must
                // match.
                GARDANIXLiveOven liveOven = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.ToList().FirstOrDefault(o => o.computerName == computerName && o.LaneID == laneID);
                if (liveOven != null)
                {
                    returnObject = new VPProcessStatus(liveOven);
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
        /// The cast throws if returnObject holds any type other than VPProcessStatus or null.
        /// </summary>
        protected override Message CreateResult()
        {
            message = new VPProcessStatusMessage();
            ((VPProcessStatusMsgBody)message.MsgBody).VPProcessStatus = (VPProcessStatus)returnObject;

            return base.CreateResult();
        }
    }

    public class VPProcessStatusMessage : Message
    {
        public VPProcessStatusMessage()
        {
            MsgBody = new VPProcessStatusMsgBody();
        }
    }
       
    public class VPProcessStatusMsgBody : MsgBody
    {
        [JsonProperty("vpProcessStatus")]
        public VPProcessStatus VPProcessStatus { get; set; }

        public VPProcessStatusMsgBody()
        {
            VPProcessStatus = null;
        }
    }

    /// <summary>
    /// A snapshot of a live oven taken when it is constructed, so later changes to the oven are not
    /// reflected.
    /// </summary>
    public class VPProcessStatus
    {
        [JsonProperty("computerId")]
        public string ComputerID { get; set; }

        [JsonProperty("computerName")]
        public string ComputerName { get; set; }

        [JsonProperty("ovenId")]
        public string OvenID { get; set; }

        [JsonProperty("laneId")]
        public int LaneID { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("boardCount")]
        public int BoardCount { get; set; }

        [JsonProperty("lotId")]
        public string LotID { get; set; }

        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        [JsonProperty("status")]
        public VPProcessStatusType Status { get; set; }

        /// <summary>
        /// The order is significant because the constructor casts the oven's status by its numeric
        /// value: 0 is Green, 1 Yellow, 2 Red and 3 Grey. A value outside the defined members is
        /// kept without error as an unnamed enum value.
        /// </summary>
        public enum VPProcessStatusType
        {
            VPEnabledGreen,
            VPEnabledYellow,
            VPEnabledRed,
            VPEnabledGrey,
            VPNotEnabled
        }

        public VPProcessStatus(GARDANIXLiveOven liveOven)
        {
            ComputerID = liveOven.pcID;
            ComputerName = liveOven.computerName;
            OvenID = liveOven.ovenID;
            LaneID = liveOven.LaneID;
            ProductName = liveOven.productName;
            BoardCount = liveOven.boardCount;
            LotID = liveOven.lotID;
            Barcode = liveOven.barcode;
            
            // The oven's status is used only while VP is running, and any other state reports
            // VPNotEnabled whatever the status code holds.
            if (liveOven.isVPRunning)
            {
                // For example, a status with underlying value 2 becomes VPEnabledRed.
                this.Status = (VPProcessStatusType)liveOven.status;
            } else
            {
                this.Status = VPProcessStatusType.VPNotEnabled;
            }
        }
    }
}
