/*
 * Holds profile search criteria as lists of names, date bounds and a PWI spec, plus the display
 * strings for PWI and profile types that JSONProfileSearchTags gathers into arrays.
 * GenerateMinMaxPWI turns a PWI spec and a search type into a lower and an upper PWI bound.
 */
using GARDANIXDataStructure;
using GARDANIXUtility;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace GARDANIX.Web.Models.JSONResponseData
{
    public class JSONProfileSearchParameters
    {
        public const string PWI_TYPE_ALL = "All";
        public const string PWI_TYPE_IN_SPEC = "In Spec";
        public const string PWI_TYPE_OUT_OF_SPEC = "Out Of Spec";
        public List<String> products { get; set; }
        public List<String> customers { get; set; }
        public List<String> lsProfileType { get; set; }
        public List<String> processWindows { get; set; }
        public List<String> ovenIDs { get; set; }
        public Nullable<DateTime> minProfileStartTime { get; set; }
        public Nullable<DateTime> maxProfileStartTime { get; set; }
        public int startTimeSearchUnit { get; set; }
        public int pwiSearchType { get; set; } //0: All, 1: In Spec, 2: Out of Spec
        public float pwiSpec { get; set; }
        public Nullable<DateTime> minLastModified { get; set; }
        public Nullable<DateTime> maxLastModified { get; set; }

        public const string PROFILE_TYPE_STANDARD = "Standard Profile";
        public const string PROFILE_TYPE_MVP = "MVP Profile";
        public const string PROFILE_TYPE_MVP_Baseline = "MVP Baseline Profile";
        public const string PROFILE_TYPE_MVP_VP = "MVP VP Profile";
        #region GenerateMinMaxPWI function
        /// <summary>
        /// GenerateMinMaxPWI
        /// </summary>
        /// <param name="minPWI"></param>
        /// <param name="maxPWI"></param>
        /// <param name="fSpecPWI"></param>
        /// <param name="nSearchType"></param>
        /// <param name="nRoundNumber"></param>
        public static void GenerateMinMaxPWI(out float minPWI, out float maxPWI, float fSpecPWI, int nSearchType, int nRoundNumber = 0)
        {
            // These defaults span the whole float range, and they are what any search type other
            // than 1 or 2 returns.
            minPWI = Single.MinValue;
            maxPWI = Single.MaxValue;

            // One unit in the last kept decimal place: 1 for 0 digits, 0.1 for 1 digit. Math.Round
            // throws ArgumentOutOfRangeException for digit counts outside 0 to 15.
            double dAccuracy = 1 / Math.Pow(10, nRoundNumber);

            fSpecPWI = (float)Math.Round(fSpecPWI, nRoundNumber);

            // Example with spec 85.26 and one digit: the spec rounds to 85.3. Case 1 gives 0 to
            // about 85.2, and case 2 gives 85.3 up to float.MaxValue. The two ranges meet without
            // overlapping, and the rounded spec falls only in case 2.
            switch (nSearchType)
            {
                case 1:
                    maxPWI = fSpecPWI - (float)dAccuracy;
                    minPWI = 0;
                    break;

                case 2:
                    minPWI = fSpecPWI;
                    break;
            }
        }
        #endregion
    }
}
