using System;

namespace GARDANIXDataStructure
{
    /// <summary>What names a VP data file (its run and where it starts), sent to ask whether it is already stored.</summary>
    [Serializable]
    public class VPDataHeaderInfo
    {
        public string vpDataName { get; set; }
        public string productName { get; set; }
        public string computerID { get; set; }
        public int startBoardIndexForContinuedVP { get; set; }
    }
}
