using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>A stored process window: its name and, per section, its TC specs.</summary>
    public class ProcessWindowHeaderInfo
    {
        public string ProcessWindowName { get; set; }
        public bool SameSpecForAllTCs { get; set; }
        public List<List<ProcessSpecForTCInterface>> processSpecTCForSections { get; set; }
    }
}
