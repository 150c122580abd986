/*
 * Spec entry in a form JSON.NET can read and write, implementing ProcessSpecEntryInterface. Its
 * public properties carry the data. The interface's statistic table is implemented explicitly and
 * marked JsonIgnore, so only the MyKeyValuePair list appears in JSON.
 */
using GARDANIXDataStructure;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GARDANIX.Web.Models.JSONCore
{
    public class JSONProcessSpecEntry : ProcessSpecEntryInterface
    {
        #region fields and properties of JSONProcessSpecInterface
        public int specType { get; set; } // __sepc_type__
        public int specTypeIndex { get; set; } // __sepc_type_index__
        public string specEntryName { get; set; }//single_, no_spot_cel, middle_cel
        public string specShortEntryName { get; set; }
        public bool showPWI { get; set; }

        public bool checkedFlag { get; set; }
        public float predictedStatisticValue { get; set; }
        public float predictedPWIValue { get; set; }
        public float originalStatisticValue { get; set; }
        public float originalPWIValue { get; set; }

        /// <summary>
        /// Serialized form of the statistic table; MyKeyValuePair has settable properties, which
        /// the deserializer can fill one by one.
        /// </summary>
        public List<MyKeyValuePair> statisticInformationTable { get; set; }
        /// <summary>
        /// Explicit implementation, reachable only through a ProcessSpecEntryInterface reference,
        /// so it does not clash with the public property of the same name; JsonIgnore keeps it out
        /// of JSON.
        /// </summary>
        [JsonIgnore]
        List<KeyValuePair<string, float>> ProcessSpecEntryInterface.statisticInformationTable
        {
            get
            {
                throw new NotImplementedException();
            }
        }
        #endregion
        #region methods of ProcessSpecEntryInterface
        public List<KeyValuePair<string, float>> GetListOfValuePairOfStatisticInfo()
        {
            throw new NotImplementedException();
        }

        public bool GetStatisticInfo(string InfoName, ref float fValue)
        {
            throw new NotImplementedException();
        }

        public void SetStatisticInfo(string InfoName, float fValue)
        {
            throw new NotImplementedException();
        }
        #endregion

        public class MyKeyValuePair
        {
            public string Key { get; set; }
            public float value { get; set; }

        }
    }


}
