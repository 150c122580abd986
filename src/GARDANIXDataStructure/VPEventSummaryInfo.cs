using System;
using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>An event file of a VP: the events recorded for the VP named vpDataName. Its XmlSerializer form is the event file.</summary>
    [Serializable]
    public class VPEventSummaryInfo
    {
        public VPEventSummaryInfo()
        {
            eventInfoList = new List<EventInfo>();
        }

        public string vpDataName { get; set; }
        public List<EventInfo> eventInfoList { get; set; }
    }
}
