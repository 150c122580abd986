using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;

namespace GARDANIXDataBusiness.Common
{
    /// <summary>
    /// The solder-paste spec file: tab-separated, a header line then one line per paste. The first column is the
    /// paste's name; every other column is named "specType:statisticKey" (an eSpecType name and a key of the spec
    /// entry's statistic table, e.g. "ePeakTemperature:ProcessSpecInputLowLimits") and holds that value, or nothing.
    /// </summary>
    public class SolderPasteReader
    {
        private readonly List<string[]> pastes;
        private readonly List<KeyValuePair<eSpecType, string>> header;

        public SolderPasteReader(string filePath)
        {
            var lines = File.ReadAllLines(filePath).Where(line => line.Trim().Length > 0).Select(line => line.Split('\t').Select(cell => cell.Trim()).ToArray()).ToList();
            header = lines[0].Skip(1).Select(column => column.Split(':'))
                .Select(parts => new KeyValuePair<eSpecType, string>((eSpecType)Enum.Parse(typeof(eSpecType), parts[0]), parts[1])).ToList();
            pastes = lines.Skip(1).ToList();
        }

        /// <summary>The pastes' names, in file order. listControl (a list control to fill) has no meaning on the server: callers pass null.</summary>
        public void MakeSolderPasteNameList(ref List<string> names, object listControl)
        {
            names.AddRange(pastes.Select(paste => paste[0]));
        }

        /// <summary>The columns of that paste's line, its name first; none for an unknown paste. listControl: as above.</summary>
        public void MakeSolderPasteColumnsList(string solderPasteName, ref List<string> columns, object listControl)
        {
            var paste = pastes.FirstOrDefault(p => p[0] == solderPasteName);
            if (paste != null)
            {
                columns.AddRange(paste);
            }
        }

        /// <summary>Writes the paste's values into the checked spec entry of their spec type on every TC of the reflow section.</summary>
        public void LoadProcessSpecLimitsFromSolderPasteSpec(ref ProcessWindowSpecInterface processWindow, List<string> columns)
        {
            foreach (CPFProcessSpecTC tc in processWindow.processSpecTCForSections[(int)SectionType.ZONES])
            {
                for (int i = 1; i < columns.Count && i <= header.Count; i++)
                {
                    if (columns[i].Length == 0)
                    {
                        continue;
                    }
                    int specType = (int)header[i - 1].Key;
                    var entry = tc.processSpecEntrys.FirstOrDefault(e => e.specType == specType && e.specTypeIndex == 0) ?? tc.Add_A_Spec_Entry(specType, 0);
                    entry.checkedFlag = true;
                    entry.SetStatisticInfo(header[i - 1].Value, float.Parse(columns[i], CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
