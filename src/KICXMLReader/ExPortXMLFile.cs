/*
 * Serializes a profile with XmlSerializer as CMainProfileStructure into an in-memory XDocument and
 * returns its root element.
 */
using System.Xml.Linq;
using System.Xml.Serialization;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;

namespace KICXMLReader.ExPortXML
{
    /// <summary>Writes a profile as profile XML.</summary>
    public class ExPortXMLFile
    {
        public XElement GetElementForProfile(MainProfileInterface px)
        {
            var document = new XDocument();
            // Disposing the writer flushes it, so Root is read only once the element is complete.
            using (var writer = document.CreateWriter())
            {
                new XmlSerializer(typeof(CMainProfileStructure)).Serialize(writer, (CMainProfileStructure)px);
            }
            return document.Root;
        }
    }
}
