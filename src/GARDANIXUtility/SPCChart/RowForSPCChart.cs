using System.Collections.Generic;

namespace GARDANIXUtility.SPCChart
{
    /// <summary>One row of the SPC table: a TC (or a chart) and its value on each board.</summary>
    public class RowForSPCChart
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public List<BoardForSPCChart> BoardList { get; set; }

        public RowForSPCChart(string id, string name)
        {
            ID = id;
            Name = name;
            BoardList = new List<BoardForSPCChart>();
        }
    }
}
