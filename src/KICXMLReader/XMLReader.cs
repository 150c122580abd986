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

        /// <summary>The profile of a profile XML; an XML of another form throws InvalidOperationException.</summary>
        public MainProfileInterface GetMainProfileStructureFromXML(XElement kicXml)
        {
            using (var reader = kicXml.CreateReader())
            {
                return (CMainProfileStructure)ProfileSerializer.Deserialize(reader);
            }
        }
    }
}
