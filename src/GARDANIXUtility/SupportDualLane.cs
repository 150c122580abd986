using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GARDANIXUtility
{
    /// <summary>
    /// The ovens an oven PC reports on (ComputerInfor.CurrentOvenInfo): a JSON array of oven names indexed by lane,
    /// e.g. ["Oven 1","Oven 2"]; a plain oven name (stored before dual lanes) is the oven of lane 0.
    /// </summary>
    public static class SupportDualLane
    {
        public static JArray ConvertCurrentOvenInfoToSupportDual(string currentOvenInfo)
        {
            if (string.IsNullOrEmpty(currentOvenInfo))
            {
                return new JArray();
            }
            if (currentOvenInfo.TrimStart().StartsWith("["))
            {
                return JArray.Parse(currentOvenInfo);
            }
            return new JArray(currentOvenInfo);
        }

        /// <summary>The stored text with that lane's oven set to ovenName.</summary>
        public static string CreateCurrentOvenInfoSupportDual(string currentOvenInfo, string ovenName, int laneID)
        {
            var lanes = ConvertCurrentOvenInfoToSupportDual(currentOvenInfo);
            while (lanes.Count <= laneID)
            {
                lanes.Add("");
            }
            lanes[laneID] = ovenName;
            return lanes.ToString(Formatting.None);
        }

        /// <summary>The oven of that lane; null when none is stored for it.</summary>
        public static string GetOvenIDFromCurrentOvenInfo(string currentOvenInfo, int laneID)
        {
            var lanes = ConvertCurrentOvenInfoToSupportDual(currentOvenInfo);
            return laneID < lanes.Count ? (string)lanes[laneID] : null;
        }
    }
}
