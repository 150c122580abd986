using System;
using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>The boards and events of the production run an oven is running, for its live view.</summary>
    public class SingleOvenLiveData
    {
        public Guid ProductionRunID { get; set; }
        public List<BoardInfo> BoardInfos { get; set; }
        public List<EventInfo> EventInfos { get; set; }
    }
}
