/*
 * Spec holder for one TC that implements ProcessSpecForTCInterface; JSON.NET reads and writes its
 * public properties, including an array of JSONProcessSpecEntry.
 */
using System;
using System.Collections.Generic;
using GARDANIXDataStructure;
using Newtonsoft.Json;

namespace GARDANIX.Web.Models.JSONCore
{
    public class JSONProcessSpecTC : ProcessSpecForTCInterface
    {
        public int sectionID { get; set; }
        public int numberOfSpecEntry { get; set; }

        public int theTCID { get; set; }
        public string label { get; set; }
        public bool checkedFlag { get; set; }

        /// <summary>
        /// A concrete JSONProcessSpecEntry array lets JSON.NET know which type to build; the
        /// interface's list property is implemented explicitly under the same name and hidden from
        /// JSON.
        /// </summary>
        public JSONProcessSpecEntry[] processSpecEntrys { get; set; }
        [JsonIgnore]
        List<ProcessSpecEntryInterface> ProcessSpecForTCInterface.processSpecEntrys
        {
            get
            {
                throw new NotImplementedException();
            }
        }
        #region methods of JSONProcessSpecTC
        public ProcessSpecEntryInterface Get_A_Spec_Entry(int nSpecType, int nSpecIndex)
        {
            throw new NotImplementedException();
        }
        public List<ProcessSpecEntryInterface> Get_A_Spec_Entry_List()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
