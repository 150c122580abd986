namespace GARDANIXUtility.SPCChart
{
    /// <summary>The X̄ chart, with the spec limits of the statistic (-10000000 when the spec has none).</summary>
    public class XBarChartWithSpecControl : XBarChart
    {
        public float USpec { get; set; }
        public float LSpec { get; set; }

        public XBarChartWithSpecControl(string name)
            : base(name)
        {
        }
    }
}
