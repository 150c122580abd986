/*
 * Returns a product's process window to MES as trimmed JSON. The profile model finds a profile for
 * the calling user and the product. Its processWindowSpecs subtree is cut down to the first
 * section, with bookkeeping and computed value fields removed and only the entries whose
 * checkedFlag is true kept. The result is passed on as a raw JToken, so the processWindow field
 * carries exactly this edited tree.
 */
using GARDANIX.Web.Models.Business;
using GARDANIXDataStructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace GARDANIX.Web.Controllers.MES
{
    [AllowAnonymous]
    [Route("api/ProcessWindow")]
    public class ProcessWindowController : MESBaseApiController
    {
        public ProcessWindowController()
        {
            MessageName = "CALRELOR.ReflowInspection.SendProcessWindow";
        }

        public Message Get(string product)
        {
            try
            {
                using (ProfileSupportMESModel profileModel = new ProfileSupportMESModel())
                {
                    // User.Identity.Name is passed in, so the result can depend on who is calling
                    // even though the route allows anonymous access.
                    object profileObject = profileModel.GetProcessWindow(User.Identity.Name, product);
                    
                    if (profileObject != null)
                    {
                        // A null profile leaves returnObject null, so no success status is set.
                        returnObject = CreateJsonForProcessWindow(profileObject);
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
            message = new ProcessWindowMessage();
            ((ProcessWindowMsgBody)message.MsgBody).ProcessWindow = returnObject;

            return base.CreateResult();
        }

        private object CreateJsonForProcessWindow(object predictedProfile)
        {
            // The subtree is detached so that it can be edited and returned alone. A missing
            // profile or processWindowSpecs key raises NullReferenceException, which the catch in
            // Get handles.
            JToken processWindowToken = JObject.FromObject(predictedProfile)["profile"]["processWindowSpecs"].DeepClone();

            //Edit Data
            processWindowToken["pwNameIsUsedForEachTC"].Parent.Remove();
            // Indexing gives the value, and its Parent is the JProperty, so removing it deletes
            // both key and value. If a key is absent the indexer returns null and the call throws.
            processWindowToken["beltOrRail"].Parent.Remove();
            processWindowToken["numberOfProcessSpecInputValues"].Parent.Remove();
            processWindowToken["baseOvenRecipe"].Parent.Remove();
            processWindowToken["distanceToCalculateExitTemperature"].Parent.Remove();

            ((JArray)processWindowToken["processSpecTCForSections"]).RemoveAt(1);
            // The second section was just removed, so numberOfSections is updated to match.
            // RemoveAt(1) throws if there are fewer than two sections.
            processWindowToken["numberOfSections"] = 1;

            //Remove the unused
            foreach (var processSpecTCGroup in (JArray)processWindowToken["processSpecTCForSections"][0])
            {
                // This runs for every TC group in the single remaining section.
                processSpecTCGroup["numberOfSpecEntry"].Parent.Remove();
                JArray processSpecEntrys = (JArray)processSpecTCGroup["processSpecEntrys"];
                foreach (var predictedSpec in processSpecEntrys)
                {
                    // These computed, original and print-only fields are dropped from every entry
                    // before the checked filter runs.
                    predictedSpec["compensatedPWIValue"].Parent.Remove();
                    predictedSpec["compensatedStatisticValue"].Parent.Remove();
                    predictedSpec["compensatedVPPWIValue"].Parent.Remove();
                    predictedSpec["compensatedVPStatisticValue"].Parent.Remove();
                    predictedSpec["originalPWIValue"].Parent.Remove();
                    predictedSpec["originalStatisticValue"].Parent.Remove();
                    predictedSpec["predictedPWIValue"].Parent.Remove();
                    predictedSpec["predictedStatisticValue"].Parent.Remove();
                    predictedSpec["specEntryNameForPrint"].Parent.Remove();
                    predictedSpec["specFullDetail"].Parent.Remove();
                }

                //Remove Unchecked
                int count = processSpecEntrys.Count;
                // Unchecked entries cannot be removed inside a foreach, because changing a JArray
                // while enumerating it throws. Instead the loop runs a fixed count of times and
                // moves currentIndex forward only past kept entries. For flags [T,F,F,T]: keep
                // index 0; remove at 1 twice; keep and advance to 2, which leaves two entries.
                int currentIndex = 0;
                for (int i = 0; i < count; i++)
                {
                    // The cast throws if checkedFlag is missing or null.
                    if (!(bool)processSpecEntrys[currentIndex]["checkedFlag"])
                    {
                        processSpecEntrys.RemoveAt(currentIndex);
                        continue;
                    }

                    // Kept entries lose the flag, since every remaining entry is checked anyway.
                    processSpecEntrys[currentIndex]["checkedFlag"].Parent.Remove();
                    currentIndex++;
                }
            }

            return processWindowToken;
        }
    }

    public class ProcessWindowMessage : Message
    {
        public ProcessWindowMessage()
        {
            MsgBody = new ProcessWindowMsgBody();
        }
    }

    /// <summary>
    /// Typed as object so that the JToken is serialized as it is.
    /// </summary>
    public class ProcessWindowMsgBody : MsgBody
    {
        [JsonProperty("processWindow")]
        public object ProcessWindow { get; set; }

        public ProcessWindowMsgBody()
        {
            ProcessWindow = null;
        }
    }
}
