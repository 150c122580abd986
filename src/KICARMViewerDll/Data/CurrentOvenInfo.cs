namespace KICARMViewerDll.Data
{
    /// <summary>The ovens an oven PC reports on, as stored for the PC (encoded per lane).</summary>
    public class CurrentOvenInfo
    {
        public string ComputereID { get; set; }
        public string OvenID { get; set; }
    }
}
