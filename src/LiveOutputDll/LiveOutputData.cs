using System;
using System.Collections.Generic;

namespace LiveOutputDll
{
    /// <summary>
    /// The head of a live data output packet from an oven PC: the run it belongs to and the names of the values of its boards.
    /// </summary>
    public class LiveOutputDataHeaderInfo
    {
        public string ProductName { get; set; }
        public long VPStartTime { get; set; }
        public List<string> ColumnNames { get; set; }
    }

    /// <summary>
    /// The data of one board in a live data output packet, the values in the order of the header's column names.
    /// </summary>
    public class LiveOutputDataInfo
    {
        public DateTime BoardTime { get; set; }
        public string Barcode { get; set; }
        public List<float> Values { get; set; }
    }
}
