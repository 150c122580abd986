namespace GARDANIXUtility.SPCChart
{
    /// <summary>The statistic and PWI of one TC on one board (or profile).</summary>
    public class BoardForSPCChart
    {
        public long TimeBoardIn { get; set; }
        public int BoardIndex { get; set; }
        public float PWI { get; set; }
        public float Statistic { get; set; }
    }
}
