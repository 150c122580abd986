/*
 * Holds one board's data within a virtual profile: its place in the run, when it entered the oven,
 * its PWI and Cpk, the conveyor, O2 and vacuum values for it, and jagged arrays of predicted and
 * compensated statistics and probe temperatures. The [Serializable] mark lets BinaryFormatter
 * write and read it, arrays included.
 */
using System;

namespace GARDANIXDataStructure
{
    /// <summary>One board of a virtual profile (VP): its identity, its PWI and the statistics predicted for it.</summary>
    [Serializable]
    public class BoardInfo
    {
        public Guid vpID { get; set; }
        /// <summary>
        /// GetSingleLiveDataDetail returns only boards whose boardIndex is above the requested
        /// start index; a start of 0 returns all of them.
        /// </summary>
        public int boardIndex { get; set; }
        public long boardID { get; set; }
        public string barcode { get; set; }
        public long timeBoardEnteredOven { get; set; }
        public bool recalculateTimeBoardEnteredOven { get; set; }
        public float displayHighestPWI { get; set; }
        public bool isEvent { get; set; }
        public float mostRecentWorstCpK { get; set; }
        public bool thisIsTheProfiledBoard { get; set; }
        public int KICprobeType { get; set; }
        public bool areMaxAndMinTempsAvailable { get; set; }
        public string boardVPDescription { get; set; }
        public int cpkSize { get; set; }
        public float currentConveyorSpeedAccordingToOven { get; set; }
        public bool directVARsO2Communication { get; set; }
        public bool enableO2MonitorForVP { get; set; }
        public float o2ForVP { get; set; }
        public int numberOfO2Channels { get; set; }
        public float newConveyorSpeed { get; set; }
        public float lastMeasuredConveyorSpeedDuringProduction { get; set; }
        public bool isVacuumOn { get; set; }
        public float vacuumPosition { get; set; }
        public float boardEntranceIntoVacuum { get; set; }
        public float boardExitOutOfVacuum { get; set; }
        public float vacuumTime { get; set; }
        /// <summary>
        /// Jagged arrays: each inner array can have its own length or be null, since nothing here
        /// fixes their sizes.
        /// </summary>
        public float[][] processSpecPredictedStatistics { get; set; }
        public float[][] processSpecPredictedPWIs { get; set; }
        public float[][] processSpecsCompensatedStatistics { get; set; }
        public float[][] processSpecCompensatedPWIs { get; set; }
        public float[][] originalKICprobeTemperaturesUsedForVP { get; set; }
        public float[][] newKICprobeTemperatures { get; set; }
    }
}
