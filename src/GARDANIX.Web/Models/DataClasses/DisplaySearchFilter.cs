/*
 * Search filter shaped for JSON: each property is read and written under the camelCase name in its
 * JsonProperty attribute, so renaming a C# property leaves the JSON names unchanged.
 */
using System.Web;
using GARDANIXUtility;
using GARDANIX.Web.Models.DataClasses;
using Newtonsoft.Json;

namespace GARDANIX.Web.Models.DataClasses
{
    public class DisplaySearchFilter
    {
        [JsonProperty(PropertyName = "ownerName")]
        public string OwnerName {get;set;}
        [JsonProperty(PropertyName = "filterName")]
        public string FilterName { get; set; }
        [JsonProperty(PropertyName = "filterData")]
        public string FilterData { get; set; }
        [JsonProperty(PropertyName = "ownerFilterName")]
        public string OwnerFilterName { get; set; }
        [JsonProperty(PropertyName = "canEdit")]
        public bool CanEdit { get; set; }
        [JsonProperty(PropertyName = "filterType")]
        public int? FilterType { get; set; }
    }
}
