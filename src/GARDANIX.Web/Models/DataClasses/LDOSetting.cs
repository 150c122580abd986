/*
 * Plain settings holders: LDOSetting groups file-creation options such as CreateFileMode, a
 * maximum file size in bytes and an LDOFileNameFormat naming pattern, while LDOUniqueFileName
 * pairs a PCID and a file name with an integer index.
 */
using System;
using GARDANIX.Web.Models.DataClasses;
using System.Xml.Serialization;
using GARDANIX.Web.Utility;

namespace GARDANIX.Web.Models.DataClasses
{
    public class LDOSetting
    {
        /// <summary>
        /// The two values defined for CreateFileMode; the property is a plain int and checks
        /// nothing on assignment.
        /// </summary>
        public const int CREATE_FILE_MODE_ONE_BOARD = 0;
        public const int CREATE_FILE_MODE_ALL_BOARD = 1;

        public int CreateFileMode { get; set; }
        public long MaxFileSizeInByte { get; set; }
        public string PCID { get; set; }
        public int LaneID { get; set; }
        public string OvenName { get; set; }
        public int FileFormat { get; set; }
        public string CurrentFileName { get; set; }
        public LDOFileNameFormat FileNameFormat { get; set; }
        public int UsingLDO { get; set; }
        public MeasureUnit GardanixMeasureUnit { get; set; }
        public Int64 VPStartTime { get; set; }
    }
    
    public class LDOUniqueFileName
    {
        public string PCID { get; set; }
        public string FileName { get; set; }
        public int Index { get; set; }
    }
}
