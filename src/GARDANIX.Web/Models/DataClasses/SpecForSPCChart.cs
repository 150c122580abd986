/*
 * Holds one spec's SPC chart data: one RowForSPCChart per TC name and a SixSigmaSPCChart that
 * SpecsForSPCChart later fills with limits and statistics. StartTCIndex and NumberOfBoards are not
 * set by the constructor.
 */
using GARDANIXDataBusiness.Common;
using GARDANIXDataStructure;
using GARDANIXDataStructure.SPC;
using GARDANIXUtility.SPCChart;
using System.Collections.Generic;
using System.Web;

namespace GARDANIX.Web.Models.DataClasses
{
    public class SpecForSPCChart : SimpleSpec
    {
        [Newtonsoft.Json.JsonProperty("startTCIndex")]
        public int StartTCIndex { get; set; }
        [Newtonsoft.Json.JsonProperty("numberOfProductTCs")]
        public int NumberOfProductTCs { get; set; }

        [Newtonsoft.Json.JsonProperty("numberOfBoards")]
        public int NumberOfBoards { get; set; }

        [Newtonsoft.Json.JsonProperty("tcs")]
        public List<RowForSPCChart> TCs { get; set; }
        [Newtonsoft.Json.JsonProperty("sixSigmaSPCChart")]
        public SixSigmaSPCChart SixSigmaSPCChart { get; set; }

        public SpecForSPCChart(eSpecType specType, int specIndex, List<string> tcNameList)
            :base(specType, specIndex)
        {
            NumberOfProductTCs = tcNameList.Count;
            TCs = new List<RowForSPCChart>();
            for (int index = 0; index < NumberOfProductTCs; index ++)
            {
                // Each row's id is its position as text, so TCs[i] pairs with tcNameList[i].
                TCs.Add(new RowForSPCChart(string.Format("{0}", index), tcNameList[index]));
            }
            SixSigmaSPCChart = new SixSigmaSPCChart();
        }
    }
}
