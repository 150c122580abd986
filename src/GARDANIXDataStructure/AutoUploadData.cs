namespace GARDANIXDataStructure
{
    /// <summary>
    /// An upload from the auto-uploader (JSON): a profile or VP data file, BinaryFormatter-serialised in FileData,
    /// from a computer and an oven lane.
    /// </summary>
    public class AutoUploadData
    {
        public string Version { get; set; }
        public bool IsVPdata { get; set; }
        public bool IsVPRunning { get; set; }
        public ComputerInfor ComputerInfor { get; set; }
        public byte[] FileData { get; set; }
        public byte[] VpEventSummaryInfos { get; set; }
        public UserInformation UserInfo { get; set; }
        public string HashFile { get; set; }
        public int LaneID { get; set; }
    }
}
