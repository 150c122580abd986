/*
 * Connects the web layer to the prediction library. It builds an auto-predict configuration either
 * from the shared static default setting or from the profile's own auto-predict fields, then runs
 * CPFProfileCalculator.Optimize or Calculate on the profile and returns that integer code.
 * Extension methods turn the code into a message key string and into a decision on whether the
 * profile may be shown. Codes are read through PredictionError, whose member order fixes their
 * meaning.
 */
using System;
using GARDANIXDataStructure;
using GARDANIX.Web.Models.Taltatia;
using Newtonsoft.Json.Linq;
using GARDANIXPredictionCrossPlatform;
using System.Web.Hosting;
using System.Web;
using GARDANIXDatabaseModels.DatabaseModel;

namespace GARDANIX.Web.Models.Business
{
    public static class VTCalculation
    {
        #region Properties

        /// <summary>
        /// Request parameters: setpointsCheck holds one allow-to-change flag per zone, and
        /// userSetting is not read anywhere in this file.
        /// </summary>
        public class AutoPredictParameters
        {
            public Int32[] setpointsCheck { get; set; }
            public JObject userSetting { get; set; }
        }

        /// <summary>
        /// One mutable instance shared by every caller in the process; it supplies the defaults for
        /// CreateAutoPredictSettingFromIni.
        /// </summary>
        public static GARDANIXAutoPredictSetting GARDANIXAutoPredictSetting = new GARDANIXAutoPredictSetting();

        #endregion Properties

        #region Auto Predict
        /// <summary>
        /// With no mask given, copies the first numberOfZone flags from
        /// NavAutoPredictAllowSetpointCheck, so that array must hold at least numberOfZone items or
        /// indexing throws. A mask that is passed in is used as is, and its length is not compared
        /// with numberOfZone.
        /// </summary>
        private static CPFAutoPredictConfiguration CreateAutoPredictSettingFromIni(MainProfileInterface mainProfile, Int32[] setpointsCheck = null)
        {
            var userConfig = new CPFAutoPredictConfiguration();

            if (setpointsCheck == null)
            {
                setpointsCheck = new Int32[mainProfile.numberOfZone];
                for (int i = 0; i < mainProfile.numberOfZone; i++)
                {
                    setpointsCheck[i] = GARDANIXAutoPredictSetting.NavAutoPredictAllowSetpointCheck[i];
                }
            }

            userConfig.zonesAllowToChange = setpointsCheck;
            userConfig.algorithmToUse = GARDANIXAutoPredictSetting.NavAutoPredictAlgorithmToUse;
            userConfig.allowConveyorSpeedToVary = GARDANIXAutoPredictSetting.NavAutoPredictAllowConveyorSpeedToVary;
            userConfig.minimumConveyorSpeed = GARDANIXAutoPredictSetting.NavAutoPredictMinimumConveyorSpeed;
            userConfig.maximumConveyorSpeed = GARDANIXAutoPredictSetting.NavAutoPredictMaximumConveyorSpeed;
            userConfig.allowSetpointsToVary = GARDANIXAutoPredictSetting.NavAutoPredictAllowSetpointsToVary;
            userConfig.targetPWI = GARDANIXAutoPredictSetting.NavAutoPredictTargetPWI;

            return userConfig;
        }

        /// <summary>
        /// Same shape as the ini variant, but every field comes from the profile and the default
        /// mask allows every zone: numberOfZone 3 gives {1,1,1}.
        /// </summary>
        private static CPFAutoPredictConfiguration CreateAutoPredictSettingFromProfile(MainProfileInterface mainProfile, Int32[] setpointsCheck = null)
        {
            var userConfig = new CPFAutoPredictConfiguration();

            if (setpointsCheck == null)
            {
                setpointsCheck = new Int32[mainProfile.numberOfZone];
                for (int i = 0; i < mainProfile.numberOfZone; i++)
                {
                    setpointsCheck[i] = 1;
                }
            }

            userConfig.zonesAllowToChange = setpointsCheck;
            userConfig.algorithmToUse = mainProfile.autoPredictAlgorithmToUse;
            userConfig.allowConveyorSpeedToVary = mainProfile.autoPredictAllowConveyorSpeedToVary;
            userConfig.minimumConveyorSpeed = mainProfile.autoPredictMinimumConveyorSpeed;
            userConfig.maximumConveyorSpeed = mainProfile.autoPredictMaximumConveyorSpeed;
            userConfig.allowSetpointsToVary = mainProfile.autoPredictAllowSetpointsToVary;
            userConfig.targetPWI = mainProfile.autoPredictTargetPWI;

            return userConfig;
        }

        /// <summary>
        /// Scores the profile against its process window and predicts the best setting: the search that the
        /// configuration allows (the profile's own auto-predict setting with bUseProfileSetting, else the
        /// default one), from the recorded setting when bFromRecordedSetting, else from the current prediction.
        /// Returns a PredictionError.
        /// </summary>
        public static int AutoPrediction(MainProfileInterface mainProfile, bool bUseProfileSetting, bool bFromRecordedSetting, AutoPredictParameters parameters)
        {
            // Only a CMainProfileStructure can be calculated; null or any other implementation
            // returns code 9 without touching the profile.
            var profile = mainProfile as CMainProfileStructure;
            if (profile == null)
            {
                return (int)PredictionError.MISSING_PROFILE_DATA;
            }
            // Clearing the predicted speed and top setpoints before Optimize is what makes the
            // search start from the recorded setting; the profile object is changed in place.
            if (bFromRecordedSetting)
            {
                profile.predictedConveyorSpeed = 0;
                profile.predictedZoneSetpointsTop = null;
            }
            // Null parameters leave the mask null, so the chosen builder fills in its default
            // mask.
            Int32[] setpointsCheck = parameters == null ? null : parameters.setpointsCheck;
            var config = bUseProfileSetting ? CreateAutoPredictSettingFromProfile(mainProfile, setpointsCheck) : CreateAutoPredictSettingFromIni(mainProfile, setpointsCheck);
            return CPFProfileCalculator.Optimize(profile, config);
        }

        /// <summary>An MVP profile is scored as recorded: its statistics and PWI at the recorded setting, no search.</summary>
        public static int CalculateMVP(MainProfileInterface mainProfile, AutoPredictParameters parameters)
        {
            var profile = mainProfile as CMainProfileStructure;
            if (profile == null)
            {
                return (int)PredictionError.MISSING_PROFILE_DATA;
            }
            // Clears the prediction in place so that Calculate scores the recorded setting.
            profile.predictedConveyorSpeed = 0;
            profile.predictedZoneSetpointsTop = null;
            return CPFProfileCalculator.Calculate(profile);
        }
        #endregion Auto Predict
        /// <summary>
        /// Resource keys whose values equal their own names; GetPredictionErrorString returns them
        /// as they are, not as display text.
        /// </summary>
        private static readonly string IDS_HM2_61 = "IDS_HM2_61";
        private static readonly string IDS_HM2_62 = "IDS_HM2_62";
        private static readonly string IDS_HM2_80 = "IDS_HM2_80";
        private static readonly string IDS_HM2_81 = "IDS_HM2_81";
        private static readonly string IDS_HM2_63 = "IDS_HM2_63";
        private static readonly string IDS_HM2_64 = "IDS_HM2_64";
        private static readonly string IDS_HM2_65 = "IDS_HM2_65";
        private static readonly string IDS_HM2_66 = "IDS_HM2_66";
        private static readonly string IDS_HM2_67 = "IDS_HM2_67";
        private static readonly string IDS_HM2_68 = "IDS_HM2_68";
        private static readonly string IDS_HM2_69 = "IDS_HM2_69";
        private static readonly string IDS_HM2_82 = "IDS_HM2_82";
        private static readonly string IDS_MISSING_PROFILE_DATA = "IDS_MISSING_PROFILE_DATA";
        private static readonly string IDS_PROFILE_DOWNLOAD_FAILED = "IDS_PROFILE_DOWNLOAD_FAILED";
        private static readonly string IDS_WAVE_ERROR_1 = "IDS_WAVE_ERROR_1";
        private static readonly string IDS_HM2_77 = "IDS_HM2_77";
        private static readonly string IDS_HM2_78 = "IDS_HM2_78";
        private static readonly string IDS_HM2_79 = "IDS_HM2_79";
        private static readonly string IDS_NO_SW_KEY = "IDS_NO_SW_KEY";
        private static readonly string IDS_HM2_70 = "IDS_HM2_70";

        /// <summary>
        /// Members take the implicit values 0 to 18 in declaration order, and the integer codes
        /// from Optimize and Calculate are cast to this type. Inserting or reordering a member
        /// would change the meaning of every code after it.
        /// </summary>
        private enum PredictionError
        {
            PREDICTION_OK = 0,                                      //0
            AIR_TC_NOT_HIGHEST_PEAK_TEMPERATURE,                    //1
            AIR_TC_NOT_FIRST_TC,                                    //2
            PROBLEMS_RESAMPLING_SETPOINT_TEMPERATURE,               //3
            CALCULATED_OVEN_LENGTH_LESS_THAN_ZERO,                  //4
            CALCULATED_SETPOINT_POSITIONS_ARE_OUT_OF_ORDER,         //5
            PROGRAMMING_ERROR,                                      //6
            AT_LEAST_ONE_TC_WAS_OVER_RANGE,                         //7
            PROBLEMS_RESAMPLING_KICPROBE_TEMPERATURE,               //8
            MISSING_PROFILE_DATA,                                   //9
            WAVE_AIR_TC_DOES_NOT_PASS_THE_MAX_RS,                   //10
            OVEN_CONVEYOR_SPEED_NEEDS_TO_BE_CALIBRATED,             //11
            PROFILE_DOWNLOAD_FAILED,                                //12
            NOT_ALL_TC_TOUCHED_WAVE,                                //13
            AIR_REACH_MID_IN_PREHEAT_THEN_COOLING_IN_GAP_PREHEAT_WAVE, //14
            WAVE_SURFER_TC2_NOT_TOUCH_BOTH_WAVE,                    //15
            WAVE_SURFER_TC3_NOT_TOUCH_BOTH_WAVE,                    //16
            AT_LEAST_ONE_TC_WAS_NEGATIVE,                           //17
            PREDICTION_ERROR_NO_SW_KEY                              //18
        }

        /// <summary>
        /// Extension form of GetPredictionErrorString; managedPx is passed along but is not read
        /// there.
        /// </summary>
        public static string GetBadProfileMessage(this MainProfileInterface managedPx, int nError)
        {
            return GetPredictionErrorString(nError, managedPx);
        }

        private static string GetPredictionErrorString(int errorCode, MainProfileInterface managedPx)
        {
            // Set to false and never changed, so code 3 always maps to IDS_HM2_65 and code 5
            // always maps to IDS_HM2_68.
            var bConveyorSpeedCheck = false;
            var msg = "";
            // Casting an out-of-range int to an enum does not throw: code 25 reaches the default
            // branch and returns IDS_HM2_70.
            var predictionError = (PredictionError)errorCode;

            switch (predictionError)
            {
                case PredictionError.PREDICTION_OK:
                    msg = IDS_HM2_61;
                    break;
                case PredictionError.AIR_TC_NOT_HIGHEST_PEAK_TEMPERATURE:
                    msg = IDS_HM2_62;
                    break;
                case PredictionError.WAVE_SURFER_TC2_NOT_TOUCH_BOTH_WAVE:
                    msg = IDS_HM2_80;
                    break;
                case PredictionError.WAVE_SURFER_TC3_NOT_TOUCH_BOTH_WAVE:
                    msg = IDS_HM2_81;
                    break;
                case PredictionError.AIR_TC_NOT_FIRST_TC:
                    msg = IDS_HM2_63;
                    break;
                case PredictionError.PROBLEMS_RESAMPLING_SETPOINT_TEMPERATURE:
                    if (bConveyorSpeedCheck)
                    {
                        msg = IDS_HM2_64;
                    }
                    else
                    {
                        msg = IDS_HM2_65;
                    }
                    break;
                case PredictionError.CALCULATED_OVEN_LENGTH_LESS_THAN_ZERO:
                    msg = IDS_HM2_66;
                    break;
                case PredictionError.CALCULATED_SETPOINT_POSITIONS_ARE_OUT_OF_ORDER:
                    if (bConveyorSpeedCheck)
                    {
                        msg = IDS_HM2_67;
                    }
                    else
                    {
                        msg = IDS_HM2_68;
                    }
                    break;
                case PredictionError.AT_LEAST_ONE_TC_WAS_OVER_RANGE:
                    msg = IDS_HM2_69;
                    break;
                case PredictionError.AT_LEAST_ONE_TC_WAS_NEGATIVE:
                    msg = IDS_HM2_82;
                    break;

                case PredictionError.MISSING_PROFILE_DATA:
                    msg = IDS_MISSING_PROFILE_DATA;
                    break;

                case PredictionError.PROFILE_DOWNLOAD_FAILED:
                    msg = IDS_PROFILE_DOWNLOAD_FAILED;
                    break;

                case PredictionError.WAVE_AIR_TC_DOES_NOT_PASS_THE_MAX_RS:
                    msg = IDS_WAVE_ERROR_1;
                    break;

                case PredictionError.OVEN_CONVEYOR_SPEED_NEEDS_TO_BE_CALIBRATED:
                    msg = IDS_HM2_77;
                    break;

                case PredictionError.NOT_ALL_TC_TOUCHED_WAVE:
                    msg = IDS_HM2_78;
                    break;

                case PredictionError.AIR_REACH_MID_IN_PREHEAT_THEN_COOLING_IN_GAP_PREHEAT_WAVE:
                    msg = IDS_HM2_79;
                    break;

                case PredictionError.PREDICTION_ERROR_NO_SW_KEY:
                    msg = IDS_NO_SW_KEY;
                    break;

                default:
                    msg = IDS_HM2_70; // Unknown error.  Do not know how to handle this error code
                    break;
            }

            return msg;
        }

        /// <summary>
        /// Only code 0 and code 17 (a negative thermocouple reading) allow display; every other
        /// code, unknown ones included, returns false. managedPx is not read.
        /// </summary>
        public static bool ProfileIsOkToDisplay(this MainProfileInterface managedPx, int errorCode)
        {
            var error = (PredictionError)errorCode;
            var canDisplay = false;

            if (error == PredictionError.PREDICTION_OK || error == PredictionError.AT_LEAST_ONE_TC_WAS_NEGATIVE)
            {
                canDisplay = true;
            }
            else
            {
                canDisplay = false;
            }
            return canDisplay;
        }
    }
}
