using GARDANIX.Web.Models.Taltatia;
using GARDANIXPredictionCrossPlatform;
using GARDANIXUtility;
using GARDANIX.Web.Models.DataClasses;

namespace GARDANIX.Web.Models.JSONResponseData
{
    /// <summary>
    /// Lowercase names are used as JSON keys as they stand.
    /// </summary>
    public class JSONGetProfileParameters
    {
        public string productName { get; set; }
        public string profileName { get; set; }
        public string ovenName { get; set; }
    }
}
