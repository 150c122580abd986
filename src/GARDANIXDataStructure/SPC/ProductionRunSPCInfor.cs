/*
 * Values of the baseline profile (TC labels, used and valid TCs, MVP, prophet and compensation
 * flags) sit beside the run's own start, update and event times, board count and unload state, all
 * as settable properties.
 */
using System.Collections.Generic;

namespace GARDANIXDataStructure.SPC
{
    /// <summary>A production run for its SPC chart: the boards, the process window and the TCs of its baseline profile.</summary>
    public class ProductionRunSPCInfor
    {
        public ProcessWindowSpecInterface ProcessWindow { get; set; }
        public long VPStartTime { get; set; }
        public long LastUpdatedTime { get; set; }
        public long LastEventTime { get; set; }
        public IEnumerable<BoardInfo> Boards { get; set; }
        public int LiveVPBoardCount { get; set; }
        public bool MVPBaselineEnable { get; set; }
        public bool MVPEnable { get; set; }
        public int NumberOfProductTCs { get; set; }
        public string ProcessWindowName { get; set; }
        public string ProductName { get; set; }
        public System.Guid OvenID { get; set; }
        /// <summary>
        /// ProductDataHeaderInfor.ProductIDOf maps a name to an ID by the MD5 of its UTF-8 bytes,
        /// so the same ProductName always gives the same ID.
        /// </summary>
        public System.Guid ProductID { get; set; }
        public string OvenName { get; set; }
        public int ThermalProcessType { get; set; }
        public bool UseCompensationFactorForBaseline { get; set; }
        public bool ProphetEnabled { get; set; }
        public string[] TCLabels { get; set; }
        public int[] TCUsed { get; set; }
        public int[] TCValid { get; set; }
        public bool VPUnloaded { get; set; }
    }
}
