/*
 * Option lists for profile search: names of products, profile types, process windows, ovens and
 * PWI types, plus saved and favourite filters. Each JSONSearchFilter keeps its search parameters
 * as a single string.
 */
using GARDANIXUtility;
using System;
using System.Collections.Generic;
using GARDANIXDatabaseModels;
using GARDANIX.Web.Models.DataClasses;


namespace GARDANIX.Web.Models.JSONResponseData
{
    public class JSONProfileSearchTags
    {
        /// <summary>
        /// Built from JSONProfileSearchParameters constants. The order of PWI_TYPES matches the 0,
        /// 1, 2 codes noted on pwiSearchType. readonly fixes the array references, not their
        /// elements.
        /// </summary>
        public static readonly String[] PROFILE_TYPES = { JSONProfileSearchParameters.PROFILE_TYPE_STANDARD, JSONProfileSearchParameters.PROFILE_TYPE_MVP, JSONProfileSearchParameters.PROFILE_TYPE_MVP_Baseline, JSONProfileSearchParameters.PROFILE_TYPE_MVP_VP };
        public static readonly String[] PWI_TYPES = { JSONProfileSearchParameters.PWI_TYPE_ALL, JSONProfileSearchParameters.PWI_TYPE_IN_SPEC, JSONProfileSearchParameters.PWI_TYPE_OUT_OF_SPEC };
        public List<String> productName { get; set; }
        public List<String> profileType { get; set; }
        public List<String> processWindowName { get; set; }
        public List<String> ovenName { get; set; }
        public List<String> pwiSearchType { get; set; }

        public List<JSONSearchFilter> listSearchFilter { get; set; }
        public List<JSONSearchFilter> listFavoriteSearchFilter { get; set; }
    }

    public class JSONSearchFilter
    {
        public string filterName { get; set; }
        public bool isFavorite { get; set; }
        public string jsonStringProfileSearchParamters { get; set; }
    }
}
