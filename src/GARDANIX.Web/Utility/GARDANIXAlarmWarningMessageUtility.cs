/*
 * Turns alarm and warning records into display text by looking up a message template by its ID and
 * filling it with values from the record. CreateMessageText picks the fill rule from the ID, using
 * the pfArg slots, current PWI or CPK. getDistanceUnitText supplies the unit word from the same
 * dictionary. A missing dictionary or template gives an empty string.
 */
using GARDANIX.Web.Models.Taltatia;
using KICARMViewerDll.LiveOvenManager;
using System.Collections.Generic;

namespace GARDANIX.Web.Utility
{

    public class GARDANIXAlarmWarningMessageUtility
    {
        /// <summary>
        /// Maps a distance unit index to a text key and looks it up. A null dictionary returns "";
        /// a key not in the dictionary returns null, which string.Format prints as empty.
        /// </summary>
        private static string getDistanceUnitText(Dictionary<string, string> textDictionary, int unitIndex)
        {
            var key = "";
            var value = "";

            switch (unitIndex)
            {
                case (int)DistanceUnits.DISTANCE_INCHES:
                    key = "UNIT_INCHES";
                    break;
                case (int)DistanceUnits.DISTANCE_CM:
                    key = "UNIT_CM";
                    break;
                case (int)DistanceUnits.DISTANCE_MM:
                    key = "UNIT_MM";
                    break;
            }

            if (textDictionary != null)
            {
                textDictionary.TryGetValue(key, out value);
            }

            return value;
        }

        /// <summary>
        /// liveOven.message is both the dictionary key and the case selector. When the template is
        /// missing, TryGetValue sets message to null, which the return turns into "".
        /// </summary>
        public static string CreateMessageText(Dictionary<string, string> textDictionary, GARDANIXLiveOven liveOven)
        {
            var message = "";
            if (textDictionary != null)
            {
                if (textDictionary.TryGetValue(liveOven.message, out message))
                {
                    switch (liveOven.message)
                    {
                        case "IDS_DIFFERENT_PRODUCT_LENGTH_FAILURE":
                            var unit = getDistanceUnitText(textDictionary, (int)liveOven.pfArg[2]);
                            // Rounds to one decimal (12.34 becomes 12.3); pfArg[2] holds the unit
                            // index for this ID.
                            var expectLength = System.Math.Round((double)liveOven.pfArg[0], 1);
                            var actualLength = System.Math.Round((double)liveOven.pfArg[1], 1);
                            message = string.Format(message, expectLength, actualLength, unit);
                            break;
                        case "IDS_DIFFERENT_PRODUCT_LENGTH_FAILURE2":
                            var unit2 = getDistanceUnitText(textDictionary, (int)liveOven.pfArg[1]);
                            var length = System.Math.Round((double)liveOven.pfArg[0], 1) + " " + unit2;
                            message = string.Format(message, length);
                            break;
                        case "IDS_LOST_BOARD_FAILURE":
                            var unit3 = getDistanceUnitText(textDictionary, (int)liveOven.pfArg[1]);
                            // Rounded to a whole number; Math.Round rounds halves to even, so 2.5
                            // becomes 2.
                            var distance = System.Math.Round((double)liveOven.pfArg[0]);
                            message = string.Format(message, distance, unit3);
                            break;
                        case "IDS_VP_ALARM":
                        case "IDS_VP_WARNING_5":
                            // A null PWI shows the NO_PWI_RECORDED constant instead.
                            var currentPWI = System.Math.Round(liveOven.currentPWI ?? KICARMViewerDll.Data.ARMDefine.NO_PWI_RECORDED);
                            message = string.Format(message, currentPWI);
                            break;
                        case "IDS_VP_WARNING_1_2":
                            var currentPWI2 = System.Math.Round(liveOven.currentPWI ?? KICARMViewerDll.Data.ARMDefine.NO_PWI_RECORDED);
                            // Shown when CPK is null; otherwise CPK is rounded to two decimals.
                            double cpk2 = KICARMViewerDll.Data.ARMDefine.NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
                            if (liveOven.cpk != null)
                                cpk2 = System.Math.Round(liveOven.cpk.Value, 2);
                            message = string.Format(message, currentPWI2, cpk2);
                            break;
                        case "IDS_WARING_BASELINE_PROFILE_EXPIRED":
                            var days = liveOven.pfArg[3];
                            message = string.Format(message, days);
                            break;
                        default:
                            // Still goes through formatting with no arguments, so doubled braces
                            // in the template become single braces.
                            message = string.Format(message);
                            break;
                    }
                }
            }

            return message ?? "";
        }

        /// <summary>
        /// Plain template lookup with no arguments filled in; a null dictionary or unknown ID gives
        /// "".
        /// </summary>
        public static string GetPredictionErrorMessageText(Dictionary<string, string> textDictionary, string messageID)
        {
            var message = "";
            if (textDictionary != null)
            {
                textDictionary.TryGetValue(messageID, out message);
            }
            return message ?? "";
        }
    }
}
