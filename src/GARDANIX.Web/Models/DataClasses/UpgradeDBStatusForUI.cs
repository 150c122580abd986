/*
 * Database upgrade progress sent as JSON under camelCase names; start and end times are carried as
 * strings, not DateTime values.
 */
using GARDANIXUtility;
using Newtonsoft.Json;

namespace GARDANIX.Web.Models.DataClasses
{
    public class UpgradeDBStatusForUI
    {
        [JsonProperty("isUpgradingDatabase")]
        public bool IsUpgradingDatabase { get; set; }
        [JsonProperty("upgradeSteps")]
        public string UpgradeSteps { get; set; }
        /// <summary>
        /// Nothing here limits the value to a range such as 0 to 100.
        /// </summary>
        [JsonProperty("upgradePercent")]
        public float UpgradePercent { get; set; }
        [JsonProperty("startTime")]
        public string StartTime { get; set; }
        [JsonProperty("endTime")]
        public string EndTime { get; set; }
    }
}
