/*
 * Turns an opaque VP result object into report fields. It serializes the object to a JObject and
 * reads fixed paths under headerData.pxStructure. Any missing key, empty array or value that
 * cannot be cast throws from the constructor, so the caller must be ready to catch. Setpoints are
 * paired per zone, and thermocouple statistics are grouped by TC ID, keeping only entries that are
 * flagged as checked.
 */
using GARDANIX.Web.Utility;
using GARDANIXUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace GARDANIX.Web.Controllers.MES.JsonClass
{
    /// <summary>
    /// After a VP is ran, put together the report data for that run
    /// </summary>
    public class ProductionData
    {
        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// Recipe name
        /// </summary>
        [JsonProperty("recipeName")]
        public string Recipe { get; set; }

        [JsonProperty("conveyorSpeed")]
        public float ConveyorSpeed { get; set; }

        [JsonProperty("isBoardData")]
        public bool IsBoardData { get; set; }

        [JsonProperty("highestPWI")]
        public float HighestPWI { get; set; }

        /// <summary>
        /// Temperature Setpoint
        /// </summary>
        [JsonProperty("setPointValues")]
        public List<SetPointValue> SetPointValues { get; set; }

        [JsonProperty("tcStatisticsValues")]
        public Dictionary<string, List<StatisticValue>> TCStatisticsValues { get; set; }

        #region Constructor

        public ProductionData(object vpData)
        {
            // JObject.FromObject lets the nested paths below be read by key whatever the runtime
            // type of vpData.
            var obj = JObject.FromObject(vpData);

            var pxStructure = obj["headerData"]["pxStructure"];

            // The barcode comes from the first boardInfoList entry only; an empty list makes this
            // indexing throw.
            Barcode = (string)obj["headerData"]["boardInfoList"][0]["barcode"];

            this.Recipe = (string)pxStructure["ovenRecipeName"];
            this.ConveyorSpeed = (float)pxStructure["predictedConveyorSpeed"];
            // This constructor always sets IsBoardData to true.
            this.IsBoardData = true;
            this.HighestPWI = (float)pxStructure["predictedPWI"];

            this.SetPointValues = new List<SetPointValue>();

			// numberOfZone sets the loop count. zoneSetpointsTop and zoneSetpointsBottom must each
			// have at least that many elements.
			int numberOfZone = (int)pxStructure["numberOfZone"];
			var topSetpoint = pxStructure["zoneSetpointsTop"];
			var bottomSetpoint = pxStructure["zoneSetpointsBottom"];

			for(int i = 0; i < numberOfZone; i++)
            {
                this.SetPointValues.Add(new SetPointValue
                {
                    Top = (float)topSetpoint[i],
                    Bottom = (float)bottomSetpoint[i]
                });
            }

            this.TCStatisticsValues = new Dictionary<string, List<StatisticValue>>();

            // Only the first section of processSpecTCForSections is read; later sections are
            // ignored.
            foreach (var item in (JArray)pxStructure["processWindowSpecs"]["processSpecTCForSections"][0])
            {
                var isChecked = (bool)item["checkedFlag"];

                // A TC whose checkedFlag is false gets no dictionary key at all.
                if(isChecked)
                {
                    var statisticsValues = new List<StatisticValue>();
                    
                    foreach(var entry in (JArray)item["processSpecEntrys"])
                    {
                        // A checked TC with no checked entries still gets a key, mapped to an
                        // empty list.
                        if((bool)entry["checkedFlag"])
                        {
                            statisticsValues.Add(new StatisticValue
                            {
                                Name = (string)entry["specEntryName"],
                                PWI = (float)entry["predictedPWIValue"],
                                Value = (float)entry["predictedStatisticValue"]
                            });
                        }
                    }

                    // Dictionary.Add throws ArgumentException if two checked TCs share the same
                    // theTCID.
                    this.TCStatisticsValues.Add((string)item["theTCID"], statisticsValues);
                }
            }
        }
        
        #endregion
    }
}
