using System.Collections.Generic;

namespace GARDANIXUtility.SPCChart
{
    /// <summary>One control chart: a value per board, its centre line and its control limits.</summary>
    public class XBarChart
    {
        public string Name { get; set; }
        public List<float> Datas { get; set; }
        public float XBar { get; set; }
        public float UCL { get; set; }
        public float LCL { get; set; }

        public XBarChart(string name)
        {
            Name = name;
            Datas = new List<float>();
        }
    }
}
