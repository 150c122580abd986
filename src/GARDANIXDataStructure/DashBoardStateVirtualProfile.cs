using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>The VP data of one oven over a time span: the PWI of the boards that entered it and its production runs with their events.</summary>
    public class DashBoardStateVirtualProfile
    {
        public List<double> CPKList { get; set; }
        public List<VPProductionRunHeaderInfo> VPProductionRunHeaderInfoList { get; set; }
    }
}
