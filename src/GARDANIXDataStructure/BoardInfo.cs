using System;

namespace GARDANIXDataStructure
{
    /// <summary>One board of a virtual profile (VP): its identity, its PWI and the statistics predicted for it.</summary>
    [Serializable]
    public class BoardInfo
    {
        public int boardIndex { get; set; }
        public long boardID { get; set; }
        public long timeBoardEnteredOven { get; set; }
        public float[][] processSpecPredictedStatistics { get; set; }
        public float[][] processSpecPredictedPWIs { get; set; }
        public float[][] processSpecsCompensatedStatistics { get; set; }
        public float[][] processSpecCompensatedPWIs { get; set; }
    }
}
