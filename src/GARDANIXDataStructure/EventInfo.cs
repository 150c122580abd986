using System;

namespace GARDANIXDataStructure
{
    /// <summary>An event of a production run (VP started, alarm, conveyor change...) at a time in Unix seconds.</summary>
    [Serializable]
    public class EventInfo
    {
        public long currentTime { get; set; }
        public int eventType { get; set; }
        public string eventText { get; set; }
        public string eventImage { get; set; }
    }
}
