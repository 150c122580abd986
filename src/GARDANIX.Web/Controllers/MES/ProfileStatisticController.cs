/*
 * Returns prediction statistics for a product on an oven to MES. The caller's dateTime is parsed
 * into UTC and passed to the profile model as beforeDate. The model's error is turned into English
 * text through enTextDictionary. The profile is rebuilt into a small JObject holding the
 * compensation flag and the first section's checked spec entries. Only one pair of value fields,
 * compensated or predicted, is kept, chosen by useCompensationFactorForBaseline. CreateResult
 * sends both the statistics and the text, so error text can reach the caller alongside a null
 * profileStatistic.
 */
using GARDANIX.Web.Models.Business;
using GARDANIXDataStructure;
using GARDANIXUtility.SPCChart;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using GARDANIX.Web.Utility;

namespace GARDANIX.Web.Controllers.MES
{
    [AllowAnonymous]
    [Route("api/ProfileStatistics")]
    public class ProfileStatisticController : MESBaseApiController
    {
        /// <summary>
        /// Starts empty so that the message field is sent as an empty string when no text is
        /// produced.
        /// </summary>
        private string PredictionErrorText { get; set; }

        public ProfileStatisticController()
        {
            MessageName = "CALRELOR.ReflowInspection.SendProfileStatistics";
            PredictionErrorText = string.Empty;
        }

        public Message Get(string productName, string ovenID, string dateTime)
        {
            try
            {
                // The date is parsed before the model is created. A badly formatted dateTime
                // throws FormatException, which the generic catch turns into returnMessage.
                DateTime beforeDate = ConvertStringToDateTime(dateTime);

                using (ProfileSupportMESModel profileModel = new ProfileSupportMESModel())
                {
                    object profileObject = profileModel.GetProfileStatistic(User.Identity.Name, productName, ovenID, beforeDate);
                    // This runs even when profileObject is null, so a failed lookup still yields
                    // explanatory text. It relies on enTextDictionary having been loaded through
                    // LoadMessageTextDictionary.
                    PredictionErrorText = GARDANIXAlarmWarningMessageUtility.GetPredictionErrorMessageText(enTextDictionary, profileModel.ErrorMessage);

                    if (profileObject != null)
                    {
                        returnObject = CreateJsonForProfileStatistic(profileObject);
                    }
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

        protected override Message CreateResult()
        {
            message = new ProfileStatisticMessage();
            ((ProfileStatisticMsgBody)message.MsgBody).ProfileStatistic = returnObject;
            ((ProfileStatisticMsgBody)message.MsgBody).Message = PredictionErrorText;

            return base.CreateResult();
        }

        private object CreateJsonForProfileStatistic(object predictedProfile)
        {
            // Only selected pieces of the profile are copied into a new object, instead of cloning
            // and pruning it as the process window does.
            JToken profileToken = JObject.FromObject(predictedProfile)["profile"];

            //Edit Data
            JObject newJobject = new JObject();
            newJobject["useCompensationFactorForBaseline"] = profileToken["useCompensationFactorForBaseline"];
            // Read back from the copy. The cast throws if the flag is missing or null.
            bool useCompensation = (bool)newJobject["useCompensationFactorForBaseline"];
            // Deep-cloned because the entries below are edited in place.
            newJobject["processSpecTCForSections"] = profileToken["processWindowSpecs"]["processSpecTCForSections"].DeepClone();
            ((JArray)newJobject["processSpecTCForSections"]).RemoveAt(1);
            // Matches the removal of the second section just above, which throws when fewer than
            // two sections exist.
            newJobject["numberOfSections"] = 1;

            //Remove the un-used
            foreach (var processSpecTCGroup in (JArray)newJobject["processSpecTCForSections"][0])
            {
                processSpecTCGroup["numberOfSpecEntry"].Parent.Remove();
                JArray processSpecEntrys = (JArray)processSpecTCGroup["processSpecEntrys"];
                foreach (var predictedSpec in processSpecEntrys)
                {
                    // Exactly one value pair survives: with compensation on, the predicted pair is
                    // dropped and the compensated pair kept, and with it off the reverse. Unlike
                    // the process window, the original values stay and statisticInformationTable
                    // is removed.
                    if (useCompensation)
                    {
                        predictedSpec["predictedPWIValue"].Parent.Remove();
                        predictedSpec["predictedStatisticValue"].Parent.Remove();
                    } else
                    {
                        predictedSpec["compensatedPWIValue"].Parent.Remove();
                        predictedSpec["compensatedStatisticValue"].Parent.Remove();
                    }

                    predictedSpec["compensatedVPPWIValue"].Parent.Remove();
                    predictedSpec["compensatedVPStatisticValue"].Parent.Remove();
                    predictedSpec["specEntryNameForPrint"].Parent.Remove();
                    predictedSpec["specFullDetail"].Parent.Remove();
                    predictedSpec["statisticInformationTable"].Parent.Remove();
                }

                //Remove Unchecked
                int count = processSpecEntrys.Count;
                // Same fixed-count compaction as the process window. With flags [F,T] the first
                // pass removes index 0 and the second keeps the shifted entry, leaving one entry.
                int currentIndex = 0;
                for (int i = 0; i < count; i++)
                {
                    if (!(bool)processSpecEntrys[currentIndex]["checkedFlag"])
                    {
                        processSpecEntrys.RemoveAt(currentIndex);
                        continue;
                    }

                    processSpecEntrys[currentIndex]["checkedFlag"].Parent.Remove();
                    currentIndex++;
                }
            }

            // The statistic is returned as a JObject, so its fields appear exactly as built here.
            return newJobject;
        }
    }

    public class ProfileStatisticMessage : Message
    {
        public ProfileStatisticMessage()
        {
            MsgBody = new ProfileStatisticMsgBody();
        }
    }

    /// <summary>
    /// message carries the prediction error text, which is empty when none was produced.
    /// </summary>
    public class ProfileStatisticMsgBody : MsgBody
    {
        [JsonProperty("profileStatistic")]
        public object ProfileStatistic { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        public ProfileStatisticMsgBody()
        {
            ProfileStatistic = null;
            Message = string.Empty;
        }
    }
}
