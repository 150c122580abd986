namespace KICARMViewerDll.Data
{
    /// <summary>The oven an oven PC reports on for one lane.</summary>
    public class CurrentOvenInfoSupportDualLane
    {
        public string ComputereID { get; set; }
        public string ComputerName { get; set; }
        public string OvenID { get; set; }
        public int LaneID { get; set; }
    }
}
