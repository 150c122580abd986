using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>A page of a production-run search, with the filter lists of the whole result.</summary>
    public class ProductionSearch
    {
        public List<VPProductionRunHeaderInfo> VPProductionRunHeaderInfos { get; set; }
        public int TotalProfile { get; set; }
        public IEnumerable<string> CustomerNames { get; set; }
        public IEnumerable<string> ProductNames { get; set; }
        public IEnumerable<string> LotIDs { get; set; }
        public IEnumerable<string> OvenNames { get; set; }
        public IEnumerable<string> ProcessWindowNames { get; set; }
        public RunSearchSummary RunSummary { get; set; }
    }
}
