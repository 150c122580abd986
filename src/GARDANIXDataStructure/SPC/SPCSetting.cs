using System;
using System.Collections.Generic;

namespace GARDANIXDataStructure.SPC
{
    /// <summary>The SPC chart setting of one oven and product: the spec limits and the minimum number of boards.</summary>
    public class SPCSetting
    {
        public Guid OvenID { get; set; }
        public Guid ProductID { get; set; }
        public string SPCSpecSettingJson { get; set; }
        public List<SPCSpecSetting> SPCSpecSetting { get; set; }
        public string Minimum { get; set; }
    }
}
