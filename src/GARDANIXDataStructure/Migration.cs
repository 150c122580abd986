using System;

namespace GARDANIXDataStructure
{
    /// <summary>What an import did.</summary>
    public class InsertdbReturnValue
    {
        public bool IsOverride { get; set; }
        public bool IsDuplicatedProfile { get; set; }
        public bool IsDuplicatedNotUpdate { get; set; }
        public int OvenCreatedResult { get; set; }
        public Guid ProfileHeaderId { get; set; }
        public long? StartTime { get; set; }
        public string OvenIDForDisplay { get; set; }
        public Guid ProductionRunID { get; set; }
        public long BoardTotalRecordCount { get; set; }
    }

    /// <summary>Who uploads: the factory and the oven it names.</summary>
    [Serializable]
    public class UserInformation
    {
        public string FactoryName { get; set; }
        public string OvenManufacturerName { get; set; }
        public string ModelName { get; set; }
        public string OvenSerialNumber { get; set; }
    }

    /// <summary>The computer an upload comes from: an uploader location, with its licences and the ovens it reports on.</summary>
    public class ComputerInfor
    {
        public string ComputerID { get; set; }
        public string ComputerName { get; set; }
        public bool? IsMapPing { get; set; }
        public DateTime TimeConnect { get; set; }
        public DateTime LastTimeConnect { get; set; }
        public int? NumberOfLicence { get; set; }
        public string CurrentOvenInfo { get; set; }
    }
}
