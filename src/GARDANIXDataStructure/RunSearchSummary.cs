using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>The PWI range of the runs a search found, in all and run by run.</summary>
    public class RunSearchSummary
    {
        public RunSearchSummary()
        {
            RunMinMaxPWIList = new List<RunMinMaxPWI>();
        }

        public List<RunMinMaxPWI> RunMinMaxPWIList { get; set; }
        public float maxLiveVPPWI { get; set; }
        public float minLiveVPPWI { get; set; }
    }
}
