using System;

namespace GARDANIXDataStructure
{
    /// <summary>The lowest and highest board PWI of one production run.</summary>
    public class RunMinMaxPWI
    {
        public Guid productionRunID { get; set; }
        public float maxLiveVPPWI { get; set; }
        public float minLiveVPPWI { get; set; }
    }
}
