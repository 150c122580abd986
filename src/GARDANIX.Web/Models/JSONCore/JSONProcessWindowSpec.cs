/*
 * Process window spec in a form JSON.NET can read and write, implementing
 * ProcessWindowSpecInterface. Its data sit in public settable properties. Where the interface
 * exposes a type JSON.NET cannot build, a concrete counterpart is public and the interface member
 * is implemented explicitly and ignored during serialization.
 */
using System;
using System.Collections.Generic;
using GARDANIXDataStructure;
using GARDANIXUtility;
using Newtonsoft.Json;

namespace GARDANIX.Web.Models.JSONCore
{
    public class JSONProcessWindowSpec : ProcessWindowSpecInterface
    {
        /// <summary>
        /// Nested lists of concrete JSONProcessSpecTC. Each element carries its own sectionID, and
        /// nothing here checks that this matches its position or numberOfSections.
        /// </summary>
        public List<List<JSONProcessSpecTC>> processSpecTCForSections { get; set; }
        /// <summary>
        /// Same-named interface member, reachable only through a ProcessWindowSpecInterface
        /// reference; JsonIgnore keeps it out of JSON.
        /// </summary>
        [JsonIgnore]
        List<List<ProcessSpecForTCInterface>> ProcessWindowSpecInterface.processSpecTCForSections
        {
            get
            {
                throw new NotImplementedException();
            }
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
        /// <summary>
        /// The count properties are stored as given; none is derived from the actual lengths of the
        /// lists or arrays.
        /// </summary>
        public int numberOfProductTCs { get; set; }
        public int numberOfSections { get; set; }
        public string[] pwNameIsUsedForEachTC { get; set; }

        /// <summary>
        /// Always returns null, so it is written to JSON as null and code reading through the
        /// interface gets no fixture spec.
        /// </summary>
        public FixtureSpecInterface fixtureSpec
        {
            get
            {
                return null;
            }
        }
        #region methods of ProcessWindowSpecInterface
        public void InitializeProcessWindow(int NumberOfSection, int NumberOfTC, bool SameSpecForAllTCs)
        {
            throw new NotImplementedException();
        }

        public List<ProcessSpecForTCInterface> GetProcessSpecForTCList(int nSection)
        {
            throw new NotImplementedException();
        }

        public ProcessSpecForTCInterface GetProcessSpecForTC(int nSection, int nTC)
        {
            throw new NotImplementedException();
        }

        public List<ProcessSpecForTCForEditInterface> GetProcessSpecTCListForEdit(int nSection)
        {
            throw new NotImplementedException();
        }
        public List<ProcessSpecForTCForEditInterface> GetProcessSpecTCListForEdit(int nSection, int nTCIndexToCopyForSameSpec)
        {
            throw new NotImplementedException();
        }
        public bool SaveProcessSpecForTC(List<ProcessSpecForTCForEditInterface> _processspecTC)
        {
            throw new NotImplementedException();
        }
        public float GetProcessWindowPWI(int nSection)
        {
            throw new NotImplementedException();
        }
        public float GetProcessWindowPredictedPWI(int nSection)
        {
            throw new NotImplementedException();
        }
        public float GetProcessWindowPWI()
        {
            throw new NotImplementedException();
        }
        public float GetProcessWindowPredictedPWI()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
