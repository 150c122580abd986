/*
 * Holds a process window as plain data: the window has sections, each section one spec per TC,
 * each spec its entries, and each entry a table of named values. Code works through the
 * interface-typed lists. Each class also exposes an array property that XmlSerializer uses
 * instead, converting to and from the concrete classes; JsonIgnore keeps those out of JSON. The
 * counts numberOfSections and numberOfSpecEntry are plain properties, set only by
 * CreateProcessWindowSpec and the entry Add/Remove methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using GARDANIXDataStructure;
using Newtonsoft.Json;

namespace GARDANIXPredictionCrossPlatform
{
    /// <summary>A process window as data: per section, the specs of each TC.</summary>
    [Serializable]
    public class CPFProcessWindowSpec : ProcessWindowSpecInterface
    {
        private List<List<ProcessSpecForTCInterface>> sections = new List<List<ProcessSpecForTCInterface>>();

        /// <summary>
        /// This returns the live list, not a copy, so callers' changes go straight into the window.
        /// </summary>
        [XmlIgnore]
        public List<List<ProcessSpecForTCInterface>> processSpecTCForSections { get { return sections; } }

        /// <summary>The sections in the profile XML (XmlSerializer cannot write interfaces).</summary>
        [XmlArray("processSpecTCForSections")]
        [XmlArrayItem("section")]
        [JsonIgnore]
        public CPFProcessSpecTC[][] processSpecTCForSectionsXML
        {
            // The casts throw InvalidCastException if any list holds an implementation other than
            // CPFProcessSpecTC; the setter replaces the lists wholesale with the deserialized
            // arrays.
            get { return sections.Select(s => s.Cast<CPFProcessSpecTC>().ToArray()).ToArray(); }
            set { sections = value.Select(s => s.Cast<ProcessSpecForTCInterface>().ToList()).ToList(); }
        }

        public bool sameSpecForAllTCs { get; set; }
        public string processSpecName { get; set; }
        public string solderPasteSpecName { get; set; }
        public string processSpecDescription { get; set; }
        public bool beltOrRail { get; set; }
        public float distanceToCalculateExitTemperature { get; set; }
        public string baseOvenRecipe { get; set; }
        public int thermalProcessType { get; set; }
        public int numberOfProcessSpecInputValues { get; set; }
        public int numberOfProductTCs { get; set; }
        public int numberOfSections { get; set; }
        public string[] pwNameIsUsedForEachTC { get; set; }

        /// <summary>An empty process window with numberOfSections sections of numberOfProductTCs TCs.</summary>
        public static ProcessWindowSpecInterface CreateProcessWindowSpec(int numberOfProductTCs, int numberOfSections)
        {
            // For example, (2, 3) gives three sections of two specs each, with sectionID 0–2 and
            // theTCID 0–1, and no entries.
            var spec = new CPFProcessWindowSpec { numberOfProductTCs = numberOfProductTCs, numberOfSections = numberOfSections };
            for (int section = 0; section < numberOfSections; section++)
            {
                // The lambda captures the single for-loop variable, and ToList builds the specs
                // inside each iteration while section still holds that iteration's value.
                spec.sections.Add(Enumerable.Range(0, numberOfProductTCs)
                    .Select(tc => (ProcessSpecForTCInterface)new CPFProcessSpecTC { sectionID = section, theTCID = tc }).ToList());
            }
            return spec;
        }

        public ProcessSpecForTCInterface GetProcessSpecForTC(int nSection, int nTC)
        {
            // There is no bounds check: an index outside the lists throws
            // ArgumentOutOfRangeException.
            return sections[nSection][nTC];
        }
    }

    /// <summary>The spec entries of one TC.</summary>
    [Serializable]
    public class CPFProcessSpecTC : ProcessSpecForTCInterface
    {
        private List<ProcessSpecEntryInterface> entries = new List<ProcessSpecEntryInterface>();

        public int sectionID { get; set; }
        public int numberOfSpecEntry { get; set; }
        public int theTCID { get; set; }
        public string label { get; set; }
        public bool checkedFlag { get; set; }

        [XmlIgnore]
        public List<ProcessSpecEntryInterface> processSpecEntrys { get { return entries; } }

        /// <summary>The entries in the profile XML.</summary>
        [XmlArray("processSpecEntrys")]
        [XmlArrayItem("processSpecEntry")]
        [JsonIgnore]
        public CPFProcessSpecEntry[] processSpecEntrysXML
        {
            // The same cast rule applies: every entry must be a CPFProcessSpecEntry when it is
            // written as XML.
            get { return entries.Cast<CPFProcessSpecEntry>().ToArray(); }
            set { entries = value.Cast<ProcessSpecEntryInterface>().ToList(); }
        }

        /// <summary>A copy of the entries, so they can be removed while it is walked.</summary>
        public ProcessSpecEntryInterface[] GetProcessSpecEntryArray()
        {
            // Removing from the list while enumerating it directly would make the enumerator throw
            // InvalidOperationException.
            return entries.ToArray();
        }

        public void Remove_A_Spec_Entry(int specType, int specTypeIndex)
        {
            // This removes every entry with that type and index, duplicates included; when none
            // match, the list and count stay unchanged.
            entries.RemoveAll(e => e.specType == specType && e.specTypeIndex == specTypeIndex);
            numberOfSpecEntry = entries.Count;
        }

        /// <summary>Adds an entry for that statistic, with an empty statistic table, and returns it.</summary>
        public ProcessSpecEntryInterface Add_A_Spec_Entry(int specType, int specTypeIndex)
        {
            // Duplicates are not checked, so adding the same type and index twice gives two
            // entries, which one removal clears together.
            var entry = new CPFProcessSpecEntry { specType = specType, specTypeIndex = specTypeIndex };
            entries.Add(entry);
            numberOfSpecEntry = entries.Count;
            return entry;
        }
    }

    /// <summary>One statistic of a spec, with its limits and values.</summary>
    [Serializable]
    public class CPFProcessSpecEntry : ProcessSpecEntryInterface
    {
        private List<KeyValuePair<string, float>> table = new List<KeyValuePair<string, float>>();

        public int specType { get; set; }
        public int specTypeIndex { get; set; }
        public string specEntryName { get; set; }
        public string specShortEntryName { get; set; }
        public bool showPWI { get; set; }
        public bool checkedFlag { get; set; }
        public float predictedStatisticValue { get; set; }
        public float predictedPWIValue { get; set; }
        public float originalStatisticValue { get; set; }
        public float originalPWIValue { get; set; }
        public float compensatedPWIValue { get; set; }
        public float compensatedStatisticValue { get; set; }
        public float compensatedVPPWIValue { get; set; }
        public float compensatedVPStatisticValue { get; set; }

        [XmlIgnore]
        public List<KeyValuePair<string, float>> statisticInformationTable { get { return table; } }

        /// <summary>The statistic table in the profile XML (XmlSerializer cannot read a KeyValuePair).</summary>
        [XmlArray("statisticInformationTable")]
        [XmlArrayItem("statisticInfo")]
        [JsonIgnore]
        public StatisticInfo[] statisticInformationTableXML
        {
            get { return table.Select(p => new StatisticInfo { Key = p.Key, Value = p.Value }).ToArray(); }
            set { table = value.Select(p => new KeyValuePair<string, float>(p.Key, p.Value)).ToList(); }
        }

        /// <summary>
        /// This replaces a value by removing any pairs with that exact, case-sensitive name and
        /// appending, so the pair moves to the end: [(A,1),(B,2)] with A=5 becomes [(B,2),(A,5)].
        /// </summary>
        public void SetStatisticInfo(string InfoName, float fValue)
        {
            table.RemoveAll(p => p.Key == InfoName);
            table.Add(new KeyValuePair<string, float>(InfoName, fValue));
        }

        /// <summary>
        /// Both members are attributes, so each pair is written as one statisticInfo element
        /// carrying Key and Value.
        /// </summary>
        [Serializable]
        public class StatisticInfo
        {
            [XmlAttribute]
            public string Key { get; set; }
            [XmlAttribute]
            public float Value { get; set; }
        }
    }
}
