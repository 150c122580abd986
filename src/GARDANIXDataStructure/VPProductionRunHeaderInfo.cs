using System;
using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>A production run as a search lists it (or a group of runs: one product, or one lot of a product).</summary>
    public class VPProductionRunHeaderInfo
    {
        public Guid productionRunID { get; set; }
        public string vpDataName { get; set; }
        public string productName { get; set; }
        public string lotID { get; set; }
        public string ovenName { get; set; }
        public string processWindowName { get; set; }
        public long vpStartTime { get; set; }
        public long lastUpdatedTime { get; set; }
        public int liveVPBoardCount { get; set; }
        public float maxLiveVPPWI { get; set; }
        public float minLiveVPPWI { get; set; }
        public bool vpUnloaded { get; set; }
        public List<EventInfo> EvenList { get; set; }
    }
}
