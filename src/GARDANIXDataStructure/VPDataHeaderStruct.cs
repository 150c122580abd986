/*
 * Holds a VP data file as one serializable object: run header fields, PWI range, CPK board limits,
 * probe settings, the baseline profile and the boards. The baseline sits behind the interface
 * pxStructure; pxStructureXML exposes it as the concrete CMainProfileStructure so that
 * XmlSerializer writes and reads it under the element name pxStructure. JSON skips that second
 * property. A new instance starts with an empty board list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GARDANIXPredictionCrossPlatform;
using Newtonsoft.Json;

namespace GARDANIXDataStructure
{
    /// <summary>
    /// A VP data file: the header of a production run, its baseline profile (pxStructure) and its boards.
    /// Its XmlSerializer form is the VP data XML that the uploader sends.
    /// </summary>
    [Serializable]
    public class VPDataHeaderStruct
    {
        public VPDataHeaderStruct()
        {
            boardInfoList = new List<BoardInfo>();
        }

        public string vpDataName { get; set; }
        public string productName { get; set; }
        public string ovenName { get; set; }
        public string processSpecName { get; set; }
        public string lotID { get; set; }
        public string computerID { get; set; }
        public long vpStartTime { get; set; }
        public string vpStartTimeString { get; set; }
        public long lastUpdatedTime { get; set; }
        public string lastUpdatedTimeString { get; set; }
        public long liveVPDataTotalRecordCount { get; set; }
        public int liveVPBoardCount { get; set; }
        public float maxLiveVPPWI { get; set; }
        public float minLiveVPPWI { get; set; }
        public int minimumNumberOfBoardsToIncludeInCpk { get; set; }
        public int maximumNumberOfBoardsToIncludeInCpk { get; set; }
        public bool GARDANIXHistoryFileHasBeenContinued { get; set; }
        public int startBoardIndexForContinuedVP { get; set; }
        public float KICprobeVariationAllowable { get; set; }
        public float GARDANIXProbeSensitivity { get; set; }
        public float KICprobeVariationAllowable2 { get; set; }
        public bool excludeKICprobeTCsBeforeFirstZone { get; set; }
        public bool userAskedToExcludeTheseKICprobeTCs { get; set; }
        public int maxBoardIndex { get; set; }
        public int minBoardIndex { get; set; }
        public bool UseWeightedKP { get; set; }
        public bool UseWeightedKPDeviationInTroubleshooting { get; set; }
        public float KPWeightage { get; set; }

        /// <summary>
        /// JsonIgnore is on pxStructureXML, not here, so JSON output carries the baseline through
        /// this property.
        /// </summary>
        [XmlIgnore]
        public MainProfileInterface pxStructure { get; set; }

        /// <summary>The baseline profile in the VP data XML (XmlSerializer cannot write an interface).</summary>
        [XmlElement("pxStructure")]
        [JsonIgnore]
        public CMainProfileStructure pxStructureXML
        {
            // The `as` cast yields null when pxStructure holds another MainProfileInterface
            // implementation, and XmlSerializer then writes no pxStructure element.
            get { return pxStructure as CMainProfileStructure; }
            // Reading the XML goes through this setter, so pxStructure is filled after
            // deserialization.
            set { pxStructure = value; }
        }

        public List<BoardInfo> boardInfoList { get; set; }
    }
}
