using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GARDANIXDataStructure;
using KICXMLReader;

namespace GARDANIXDataBusiness.BusinessLogic
{
    /// <summary>
    /// The process windows in use: each stored profile carries its process window (ProfileData of KICHUB.sql);
    /// a process window is known by its name, with the form of the latest profile stored under it.
    /// </summary>
    public class GARDANIXProcessWindowManagers : IDisposable
    {
        protected readonly KICHUBDbContext db = new KICHUBDbContext();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>The process window of that name; spec is left as it is when there is none.</summary>
        public void GetProcessWindowSystemStructure(ref ProcessWindowSpecInterface spec, string processWindowName)
        {
            var xml = db.Database.SqlQuery<string>("SELECT d.ProfileXML FROM ProfileData d JOIN ProfileHeader h ON h.ProfileID = d.ProfileID WHERE h.ProcessWindowName = @p0 " +
                "ORDER BY h.LastModified DESC, h.StartTime DESC LIMIT 1", processWindowName).FirstOrDefault();
            var window = xml == null ? null : ProcessWindowOf(xml);
            if (window != null)
            {
                spec = window;
            }
        }

        public List<ProcessWindowHeaderInfo> GetAllProcessWindows()
        {
            var names = db.Database.SqlQuery<string>("SELECT DISTINCT ProcessWindowName FROM ProfileHeader WHERE ProcessWindowName IS NOT NULL AND ProcessWindowName <> '' ORDER BY ProcessWindowName").ToList();
            var result = new List<ProcessWindowHeaderInfo>();
            foreach (var name in names)
            {
                ProcessWindowSpecInterface spec = null;
                GetProcessWindowSystemStructure(ref spec, name);
                if (spec != null && spec.processSpecTCForSections.Count > 0)
                {
                    result.Add(new ProcessWindowHeaderInfo { ProcessWindowName = name, SameSpecForAllTCs = spec.sameSpecForAllTCs, processSpecTCForSections = spec.processSpecTCForSections });
                }
            }
            return result;
        }

        private static ProcessWindowSpecInterface ProcessWindowOf(string profileXml)
        {
            return new XMLReader().GetMainProfileStructureFromXML(XElement.Parse(profileXml)).processWindowSpecs;
        }
    }
}
