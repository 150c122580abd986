/*
 * Search result counts: a total, plus per-oven, per-product and per-date lists of key and count
 * pairs in JSONCountingBy. Nothing here ties the sums of the lists to totalProfile.
 */
using System.Collections.Generic;
using GARDANIXDataStructure;

namespace GARDANIX.Web.Models.JSONResponseData
{
    public class JSONSearchSummary
    {
        public int totalProfile { get; set; }

        public List<JSONCountingBy> profileCountByOven { get; set; }
        public List<JSONCountingBy> profileCountByProduct { get; set; }
        public List<JSONCountingBy> profileCountByDate { get; set; }

    }

    public class JSONCountingBy
    {
        public string key { get; set; }
        public int value { get; set; }
    }
}
