/*
 * Reads solder paste names and, for each name, its column names through SolderPasteReader, and
 * caches both. getProcessWindowTemplate later uses the cache to fill a process window spec's
 * limits from the chosen paste. The constructor runs loadSolderPaste; calling it again replaces
 * the path, the reader and both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GARDANIXDataStructure;
using GARDANIXDataBusiness.Common;
using GARDANIXUtility;
using Newtonsoft.Json;

namespace GARDANIX.Web.Models.Taltatia
{
    public class SolderPaste
    {
        public string SolderPastePath { get; set; }
        private SolderPasteReader _SolderPasteReader;
        private List<String> _LsSolderPasteName;
        public List<String> LsSolderPasteName
        {
            get
            {
                return _LsSolderPasteName;
            }
            private set
            {
                _LsSolderPasteName = value;
            }
        }
        /// <summary>
        /// Maps each solder paste name to the column names read for it at load time.
        /// </summary>
        private Dictionary<string, List<string>> _ProcessWindowTemplateDictionary;


        public SolderPaste(string path)
        {
            loadSolderPaste(path);
        }

        #region Load SolderPaste from the given path
        /// <summary>
        /// Load SolderPaste from the given path
        /// </summary>
        /// <returns></returns>
        public SolderPaste loadSolderPaste(String path = null)
        {
            SolderPastePath = path;
            _SolderPasteReader = new SolderPasteReader(SolderPastePath);
            LsSolderPasteName = new List<string>();

            _ProcessWindowTemplateDictionary = new Dictionary<string, List<string>>();
            
            // The name list is passed by ref, so the reader may fill or replace it; the loop below
            // reads whatever the reader leaves in the property.
            _SolderPasteReader.MakeSolderPasteNameList(ref _LsSolderPasteName, null);
            
            foreach(var solderPasteName in LsSolderPasteName)
            {
                var lsSolderPasteColumnName = new List<string>();
                _SolderPasteReader.MakeSolderPasteColumnsList(solderPasteName, ref lsSolderPasteColumnName, null);
                // Add throws ArgumentException if the reader returns the same name twice.
                _ProcessWindowTemplateDictionary.Add(solderPasteName, lsSolderPasteColumnName);
            }

            return this;
        }
        #endregion

        #region GetProcessSpecFromSolderPasteSpec
        /// <summary>
        /// After construction the reader is never null, so this returns false only for a null
        /// template. Otherwise it sets the paste name and loads limits using the cached column
        /// list; an unknown solderPasteName throws KeyNotFoundException at the dictionary lookup.
        /// </summary>
        public bool getProcessWindowTemplate(string solderPasteName, ref ProcessWindowSpecInterface processWindowTemplate)
        {
            if (_SolderPasteReader != null && processWindowTemplate != null)
            {
                processWindowTemplate.solderPasteSpecName = solderPasteName;
                var lsColumnNames = _ProcessWindowTemplateDictionary[solderPasteName];
                _SolderPasteReader.LoadProcessSpecLimitsFromSolderPasteSpec(ref processWindowTemplate, lsColumnNames);
                return true;
            }
            return false;
        }
        #endregion
    }
}
