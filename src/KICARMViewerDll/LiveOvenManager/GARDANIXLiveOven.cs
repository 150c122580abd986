/*
 * Holds what an oven PC last reported for one lane and turns it into a display colour and a text
 * key. The caller fills the properties first (alarmID, isVPRunning, currentPWI, cpk) and then
 * calls CreateMessageAndStatus, which sets liveOvenStatus, status and message. Nothing recomputes
 * these when a property changes later. A recognised alarm code takes precedence, and any other
 * code falls through to the PWI and Cpk thresholds.
 */
using System;
using KICARMViewerDll.Data;
using KICARMViewerDll.GARDANIX;

namespace KICARMViewerDll.LiveOvenManager
{
    /// <summary>One oven lane as its oven PC last reported it: run, boards, PWI and Cpk, with the status colour and message they give.</summary>
    public class GARDANIXLiveOven
    {
        /// <summary>A PWI from here on is out of the process window.</summary>
        public const float PWI_ALARM = 100;
        /// <summary>A PWI from here on is close to the edge of the process window.</summary>
        public const float PWI_WARNING = 95;
        /// <summary>A Cpk below this is a process that is not capable enough.</summary>
        public const float CPK_WARNING = 1.33f;

        /// <summary>
        /// status, alarmID, liveOvenStatus and TimePing keep their default zero values until a
        /// caller sets them or CreateMessageAndStatus runs.
        /// </summary>
        public GARDANIXLiveOven(string computerID, string ovenName, string computerName, string ovenIDForDisplay, int laneID)
        {
            pcID = computerID;
            ovenID = ovenName;
            this.computerName = computerName;
            this.ovenIDForDisplay = ovenIDForDisplay;
            LaneID = laneID;
            // A missing PWI or Cpk is marked by a sentinel value, not by null, and
            // CreateStatusFromPWI treats both the sentinel and null as absent.
            currentPWI = minPWI = maxPWI = ARMDefine.NO_PWI_RECORDED;
            cpk = ARMDefine.NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
            productionRun = new ProductionRun();
            message = "";
        }

        public string pcID { get; set; }
        public string computerName { get; set; }
        public string ovenID { get; set; }
        public string ovenIDForDisplay { get; set; }
        public int LaneID { get; set; }
        public DateTime TimePing { get; set; }
        public int liveOvenStatus { get; set; }
        public int alarmID { get; set; }
        public string message { get; set; }
        public float[] pfArg { get; set; }
        public ARMVPAlarm.eVPAlarmColor status { get; set; }
        public string productName { get; set; }
        public string lotID { get; set; }
        public string barcode { get; set; }
        public int boardCount { get; set; }
        public float? minPWI { get; set; }
        public float? maxPWI { get; set; }
        public float? currentPWI { get; set; }
        public float? cpk { get; set; }
        public bool isVPRunning { get; set; }
        public bool isStartVP { get; set; }
        public bool isVPEnd { get; set; }
        public string csKICID { get; set; }
        public ProductionRun productionRun { get; set; }

        /// <summary>
        /// Sets liveOvenStatus, status and message (an IDS_ text key) from the alarm the oven PC sent, or, without one,
        /// from the PWI of the last board and the Cpk of the run.
        /// </summary>
        public void CreateMessageAndStatus()
        {
            // Only NOT_ONLINE counts as offline. Every other code marks the lane RUNNING, even
            // when isVPRunning is false.
            liveOvenStatus = alarmID == (int)eOvenAlarm.NOT_ONLINE ? (int)eOvenStatus.OFFLINE : (int)eOvenStatus.RUNNING;
            switch ((eOvenAlarm)alarmID)
            {
                case eOvenAlarm.NOT_ONLINE:
                    SetStatus(ARMVPAlarm.eVPAlarmColor.Grey, "IDS_OVEN_NOT_ONLINE");
                    break;
                case eOvenAlarm.TEMPERATURE_PROFILING:
                    SetStatus(ARMVPAlarm.eVPAlarmColor.Grey, "IDS_TEMPERATURE_PROFILING");
                    break;
                case eOvenAlarm.DIFFERENT_PRODUCT_LENGTH_FAILURE:
                    SetStatus(ARMVPAlarm.eVPAlarmColor.EQUIPMENT, "IDS_DIFFERENT_PRODUCT_LENGTH_FAILURE");
                    break;
                case eOvenAlarm.DIFFERENT_PRODUCT_LENGTH_FAILURE2:
                    SetStatus(ARMVPAlarm.eVPAlarmColor.EQUIPMENT, "IDS_DIFFERENT_PRODUCT_LENGTH_FAILURE2");
                    break;
                case eOvenAlarm.LOST_BOARD_FAILURE:
                    SetStatus(ARMVPAlarm.eVPAlarmColor.EQUIPMENT, "IDS_LOST_BOARD_FAILURE");
                    break;
                case eOvenAlarm.VP_ALARM:
                    SetStatus(ARMVPAlarm.eVPAlarmColor.Red, "IDS_VP_ALARM");
                    break;
                case eOvenAlarm.BASELINE_PROFILE_EXPIRED:
                    SetStatus(ARMVPAlarm.eVPAlarmColor.Yellow, "IDS_WARING_BASELINE_PROFILE_EXPIRED");
                    break;
                default:
                    // Any alarmID not listed above is judged only by the run state, the PWI and
                    // the Cpk.
                    CreateStatusFromPWI();
                    break;
            }
        }

        private void CreateStatusFromPWI()
        {
            // Example: with currentPWI = 97, hasPWI is true, and a running VP gives Yellow with
            // IDS_VP_WARNING_5.
            bool hasPWI = currentPWI.HasValue && currentPWI.Value != ARMDefine.NO_PWI_RECORDED;
            bool hasCpk = cpk.HasValue && cpk.Value != ARMDefine.NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
            // The order of the checks decides ties. A stopped VP is Grey even with a PWI of 120,
            // and a PWI of 96 wins over a Cpk of 1.0. The bounds are inclusive, so a PWI of
            // exactly 100 is Red and exactly 95 is Yellow.
            if (!isVPRunning)
            {
                SetStatus(ARMVPAlarm.eVPAlarmColor.Grey, "");
            }
            else if (hasPWI && currentPWI.Value >= PWI_ALARM)
            {
                SetStatus(ARMVPAlarm.eVPAlarmColor.Red, "IDS_VP_ALARM");
            }
            else if (hasPWI && currentPWI.Value >= PWI_WARNING)
            {
                SetStatus(ARMVPAlarm.eVPAlarmColor.Yellow, "IDS_VP_WARNING_5");
            }
            else if (hasCpk && cpk.Value < CPK_WARNING)
            {
                SetStatus(ARMVPAlarm.eVPAlarmColor.Yellow, "IDS_VP_WARNING_1_2");
            }
            else
            {
                SetStatus(ARMVPAlarm.eVPAlarmColor.Green, "");
            }
        }

        /// <summary>
        /// Apart from the constructor's empty message, this class writes status and message only
        /// here, so the two change together.
        /// </summary>
        private void SetStatus(ARMVPAlarm.eVPAlarmColor color, string messageKey)
        {
            status = color;
            message = messageKey;
        }
    }
}
