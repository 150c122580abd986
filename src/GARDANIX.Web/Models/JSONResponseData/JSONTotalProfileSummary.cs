/*
 * Pairs a search summary with a list of ProfileHeaderInfo entries.
 */
using System.Collections.Generic;
using GARDANIXDataStructure;

namespace GARDANIX.Web.Models.JSONResponseData
{
    public class JSONTotalProfileSummary
    {
        public JSONSearchSummary searchSummary { get; set; }
        public List<ProfileHeaderInfo> listProfileHeaderInfo { get; set; }
    }
}
