using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;

namespace KICXMLReader
{
    /// <summary>Reads the profile XML (the XmlSerializer form of CMainProfileStructure) into a profile.</summary>
    public class XMLReader
    {
        private static readonly XmlSerializer ProfileSerializer = new XmlSerializer(typeof(CMainProfileStructure));
        private static readonly XmlSerializer VPDataSerializer = new XmlSerializer(typeof(VPDataHeaderStruct));
        private static readonly XmlSerializer VPEventSerializer = new XmlSerializer(typeof(VPEventSummaryInfo));

        /// <summary>The profile of a profile XML; an XML of another form throws InvalidOperationException.</summary>
        public MainProfileInterface GetMainProfileStructureFromXML(XElement kicXml)
        {
            using (var reader = kicXml.CreateReader())
            {
                return (CMainProfileStructure)ProfileSerializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// The VP data of a VP data XML file (the XmlSerializer form of VPDataHeaderStruct); without readBoardInfo its
        /// board list is left empty.
        /// </summary>
        public VPDataHeaderStruct GetVPDataHeaderStructFromPath(string filePath, bool readBoardInfo)
        {
            VPDataHeaderStruct vpData;
            using (var stream = File.OpenRead(filePath))
            {
                vpData = (VPDataHeaderStruct)VPDataSerializer.Deserialize(stream);
            }
            if (!readBoardInfo)
            {
                vpData.boardInfoList.Clear();
            }
            return vpData;
        }

        /// <summary>
        /// The events of the event XML files (the XmlSerializer form of VPEventSummaryInfo) in a folder, by VP data name,
        /// then by file name.
        /// </summary>
        public Dictionary<string, Dictionary<string, VPEventSummaryInfo>> GetVPEventSummaryInfosFromPath(string folder)
        {
            var events = new Dictionary<string, Dictionary<string, VPEventSummaryInfo>>();
            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                VPEventSummaryInfo eventSummary;
                using (var stream = File.OpenRead(file))
                {
                    eventSummary = (VPEventSummaryInfo)VPEventSerializer.Deserialize(stream);
                }
                if (!events.ContainsKey(eventSummary.vpDataName))
                {
                    events[eventSummary.vpDataName] = new Dictionary<string, VPEventSummaryInfo>();
                }
                events[eventSummary.vpDataName][Path.GetFileName(file)] = eventSummary;
            }
            return events;
        }
    }
}
