/*
 * Flat view of one profile: names, oven, PWI as a double, computer details, and start and
 * last-modified times held both as Int64 timestamps and as DateTime values.
 */
using GARDANIXDataStructure;
using GARDANIX.Web.Models;
using System;
namespace GARDANIX.Web.Models.Taltatia
{
    public class ProfileDataViewModel
    {
        public Guid ProfileID { get; set; }
        public string Product { get; set; }
        public string Profile { get; set; }
        public string Customer { get; set; }
        public string ProcessWindow { get; set; }
        public string OvenID { get; set; }
        public Double PWI { get; set; }
        /// <summary>
        /// Each timestamp and its DateTime counterpart are set separately; nothing here keeps them
        /// consistent.
        /// </summary>
        public Int64 startTimeTimestamp { get; set; }
        public DateTime StartTime { get; set; }
        public String StartTimeString { get { return "Don't use this"; } }
        public Int64 lastModifiedTimestamp { get; set; }
        public DateTime LastModified { get; set; }
        public String LastModifiedString { get { return "Don't use this"; } }
        public string Description { get; set; }
        public string ComputerID { get; set; }
        public string ComputerName { get; set; }
        public ProfileDataViewModel()
        {
        }

    }
}
