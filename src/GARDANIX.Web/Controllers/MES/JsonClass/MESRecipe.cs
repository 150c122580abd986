/*
 * Turns a stored recipe and a live oven record into JSON shapes for MES responses. MESRecipe
 * decodes the recipe's byte-array setpoints into float arrays and pairs them zone by zone.
 * MESOvenStatus copies live oven fields one to one, puts sentinel constants in place of missing
 * PWI and Cpk readings, and builds a message text from the controller's shared text dictionary.
 */
using GARDANIX.Web.Utility;
using GARDANIXDataStructure.RestAPI;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GARDANIX.Web.Controllers.MES.JsonClass
{
    public class MESRecipe
    {
        /// <summary>
        /// Recipe name
        /// </summary>
        [JsonProperty("recipeName")]
        public string RecipeName { get; set; }

        [JsonProperty("numberOfZones")]
        public int NumberOfZones { get; set; }

        [JsonProperty("conveyorSpeed")]
        public double ConveyorSpeed { get; set; }

        /// <summary>
        /// Temperature Setpoint
        /// </summary>
        [JsonProperty("setPointValues")]
        public List<SetPointValue> SetPointValues { get; set; }

        /// <summary>
        /// Builds one SetPointValue per zone from the decoded top and bottom setpoint arrays. For
        /// example, NumberOfZones of 3 reads indices 0, 1 and 2 from each array. Both decoded
        /// arrays must hold at least NumberOfZones floats, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public MESRecipe(Recipe recipe)
        {
            this.RecipeName = recipe.RecipeName;
            this.NumberOfZones = recipe.NumberOfZone;
            this.ConveyorSpeed = recipe.ConveyorSpeed;

            // The recipe keeps setpoints as raw bytes, so they are decoded into floats before they
            // can be paired per zone.
            float[] topSetpoint = GARDANIXUtility.DBUtility.ConvertByteArrayToArray<float>(recipe.TopSetpoint);
            float[] bottomSetpoint = GARDANIXUtility.DBUtility.ConvertByteArrayToArray<float>(recipe.BottomSetpoint);

            SetPointValues = new List<SetPointValue>();
            // The loop bound comes from the recipe's zone count, not from either array's length. A
            // zone count of zero gives an empty list, not null.
            for (int i = 0; i < this.NumberOfZones; i++)
            {
                SetPointValues.Add(new SetPointValue
                {
                    Top = topSetpoint[i],
                    Bottom = bottomSetpoint[i]
                });
            }
        }

        
    }

    public class MESOvenStatus
    {
        [JsonProperty("isOnline")]
        public bool IsOnline { get; set; }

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

        [JsonProperty("alarmId")]
        public int AlarmID { get; set; }

        [JsonProperty("minPWI")]
        public float MinPWI { get; set; }

        [JsonProperty("maxPWI")]
        public float MaxPWI { get; set; }

        [JsonProperty("currentPWI")]
        public float CurrentPWI { get; set; }

        [JsonProperty("cpk")]
        public float Cpk { get; set; }

        [JsonProperty("boardCount")]
        public int BoardCount { get; set; }

        [JsonProperty("isVPRunning")]
        public bool IsVPRunning { get; set; }

        [JsonProperty("lotId")]
        public string LotID { get; set; }

        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        [JsonProperty("status")]
        public KICARMViewerDll.GARDANIX.ARMVPAlarm.eVPAlarmColor Status { get; set; }

        [JsonProperty("messsage")]
        public string Messsage { get; set; }

        /// <summary>
        /// Copies a live oven snapshot field by field. Nullable readings are replaced with sentinel
        /// constants so that every float in the JSON has a value.
        /// </summary>
        public MESOvenStatus(KICARMViewerDll.LiveOvenManager.GARDANIXLiveOven liveOven)
        {
            // Only the RUNNING status counts as online; every other live oven status gives false.
            IsOnline = liveOven.liveOvenStatus == KICARMViewerDll.Data.enLiveOvenStatus.RUNNING;
            ComputerID = liveOven.pcID;
            ComputerName = liveOven.computerName;
            OvenID = liveOven.ovenID;
            LaneID = liveOven.LaneID;
            ProductName = liveOven.productName;
            AlarmID = liveOven.alarmID;
            // A null PWI becomes NO_PWI_RECORDED. Consumers must test for that constant rather
            // than for a missing value; the same applies to the two lines that follow.
            MinPWI = liveOven.minPWI ?? KICARMViewerDll.Data.ARMDefine.NO_PWI_RECORDED;
            MaxPWI = liveOven.maxPWI ?? KICARMViewerDll.Data.ARMDefine.NO_PWI_RECORDED;
            CurrentPWI = liveOven.currentPWI ?? KICARMViewerDll.Data.ARMDefine.NO_PWI_RECORDED;
            // A null Cpk becomes NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK, which keeps "no Cpk yet"
            // apart from a real Cpk value.
            Cpk = liveOven.cpk ?? KICARMViewerDll.Data.ARMDefine.NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
            BoardCount = liveOven.boardCount;
            IsVPRunning = liveOven.isVPRunning;
            LotID = liveOven.lotID;
            Barcode = liveOven.barcode;
            Status = liveOven.status;
            // The message text is built from the controller's static text dictionary together with
            // the whole live oven object, not from the fields copied above.
            Messsage = GARDANIXAlarmWarningMessageUtility.CreateMessageText(MESBaseApiController.enTextDictionary, liveOven);
        }
    }
}
