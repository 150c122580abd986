using System.IO;
using System.Xml.Linq;

namespace GARDANIXFileIO.Config
{
    /// <summary>
    /// XML config file: &lt;rootTag&gt;&lt;section&gt;&lt;key&gt;value&lt;/key&gt;&lt;/section&gt;&lt;/rootTag&gt;.
    /// </summary>
    public class XMLConfig
    {
        private readonly string path;
        private readonly string rootTag;

        public XMLConfig(string path, string rootTag)
        {
            this.path = FileIOPath.Normalize(path);
            this.rootTag = rootTag;
        }

        /// <summary>
        /// Returns the value, or "" when the file or the element is missing.
        /// </summary>
        public string ReadConfig(string sectionTag, string keyTag)
        {
            if (!File.Exists(path))
            {
                return "";
            }

            XElement key = XDocument.Load(path).Element(rootTag)?.Element(sectionTag)?.Element(keyTag);
            return key == null ? "" : key.Value.Trim();
        }
    }
}
