namespace GARDANIXDataStructure
{
    /// <summary>A stored oven lane, as the dashboard lists it.</summary>
    public class DashBoardOvens
    {
        public string OvenID { get; set; }
        public string ComputerID { get; set; }
        public string ComputerName { get; set; }
        public string OvenName { get; set; }
        public int LaneID { get; set; }
        public string OvenIDForDisplay { get; set; }
    }
}
