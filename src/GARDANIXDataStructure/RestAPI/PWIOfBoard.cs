using System;

namespace GARDANIXDataStructure.RestAPI
{
    /// <summary>A board that passed an oven, as the MES asks for it: its VP board and PWI.</summary>
    public class PWIOfBoard
    {
        public string Product { get; set; }
        public string OvenID { get; set; }
        public string Barcode { get; set; }
        public float PWI { get; set; }

        /// <summary>Unix seconds (UTC).</summary>
        public long TimeBoardEnteredOven { get; set; }

        public Guid VPID { get; set; }
        public int BoardIndex { get; set; }
    }
}
