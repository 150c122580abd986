/*
 * Serialization shapes for the SPC chart page, with JSON names fixed by the JsonProperty
 * attributes. SPCChart pairs page settings, including a header with product, oven and time range,
 * with one SpecForSPCUI per spec. Each spec holds its TC rows and its x-bar, range and sigma
 * charts.
 */
using GARDANIXUtility.SPCChart;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GARDANIX.Web.Controllers.UIData
{
    public class SPCChart
    {
        [JsonProperty("pageSetting")]
        public SPCChartSetting Setting { get; set; }

        [JsonProperty("spcData")]
        public List<SpecForSPCUI> SPCData { get; set; }
    }

    /// <summary>
    /// Paging and header data sent under pageSetting, which is separate from the per-spec chart
    /// data.
    /// </summary>
    public class SPCChartSetting
    {
        [JsonProperty("pageHeader")]
        public SPCChartHeader Header { get; set; }

        [JsonProperty("numberOfProductTCs")]
        public int NumberOfProductTCs { get; set; }

        [JsonProperty("numberOfPage")]
        public int NumberOfPage { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }

    public class SPCChartHeader
    {
        [JsonProperty("product")]
        public string Product { get; set; }

        [JsonProperty("ovenId")]
        public string OvenID { get; set; }

        [JsonProperty("processWindow")]
        public string ProcessWindow { get; set; }

        /// <summary>
        /// Serialized as a long number, with the same type as TimeEnd.
        /// </summary>
        [JsonProperty("timeStarted")]
        public long TimeStarted { get; set; }

        [JsonProperty("timeEnd")]
        public long TimeEnd { get; set; }

        [JsonProperty("totalBoards")]
        public long TotalBoards { get; set; }

        [JsonProperty("isVPUnloaded")]
        public bool IsVPUnloaded { get; set; }
    }

    /// <summary>
    /// Per-spec chart data. The spec is identified by a type number, an index within that type, and
    /// a display name.
    /// </summary>
    public class SpecForSPCUI
    {
        [JsonProperty("specType")]
        public int SpecType { get; set; }

        [JsonProperty("specTypeIndex")]
        public int SpecTypeIndex { get; set; }

        [JsonProperty("specName")]
        public string SpecName { get; set; }

        [JsonProperty("tcs")]
        public List<RowForSPCChart> TCList { get; set; }

        /// <summary>
        /// Only the x-bar chart uses the type with spec control. Range and sigma both use the plain
        /// XBarChart type.
        /// </summary>
        [JsonProperty("xBarChart")]
        public XBarChartWithSpecControl XBar { get; set; }

        [JsonProperty("rangeChart")]
        public XBarChart Range { get; set; }

        [JsonProperty("sigmaChart")]
        public XBarChart Sigma { get; set; }

        /// <summary>
        /// Lets the page show the spec without drawing its charts.
        /// </summary>
        [JsonProperty("isChartable")]
        public bool IsChartable { get; set; }
    }
}
