using System;
using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>The stored header of a profile: what a search lists.</summary>
    [Serializable]
    public class ProfileHeaderInfo
    {
        public Guid profileID { get; set; }
        public float highestPWI { get; set; }
        public long lastModified { get; set; }
        public DateTime profileLastModified { get; set; }
        public string ovenName { get; set; }
        public string processWindowName { get; set; }
        public string productName { get; set; }
        public long startTime { get; set; }
        public DateTime profileStartTime { get; set; }
        public string profileName { get; set; }
        public string profileDescription { get; set; }
        public string computerID { get; set; }
    }

    /// <summary>A page of a profile search, with the filter lists and statistics of the whole result.</summary>
    public class ProfileSearch
    {
        public List<ProfileHeaderInfo> ProfileHeaderInfos { get; set; }
        public int TotalProfile { get; set; }
        public IEnumerable<string> ProductNames { get; set; }
        public IEnumerable<string> OvenNames { get; set; }
        public IEnumerable<string> CustomerNames { get; set; }
        public IEnumerable<string> ProcessWindowNames { get; set; }
        public IEnumerable<ProfileSearchStatistics> PerDayStatistics { get; set; }
        public object ProductNameStatistics { get; set; }
        public object OvenNamesStatistics { get; set; }
    }

    /// <summary>A count by key (a day of the week "1" = Sunday .. "7", a product, an oven).</summary>
    public class ProfileSearchStatistics
    {
        public string key { get; set; }
        public int value { get; set; }
    }

    /// <summary>A slot for one of the most recent profiles.</summary>
    public class DashBoardRecentProfile
    {
        public DashBoardRecentProfile(MainProfileInterface px)
        {
            mainProfile = px;
        }

        public MainProfileInterface mainProfile { get; private set; }
        public Guid profileID { get; set; }
    }
}
