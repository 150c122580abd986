using GARDANIXDataStructure;

namespace GARDANIX.Web.Models.JSONResponseData
{
    public class JSONMainProfilePack
    {
        public string token { get; set; }
        /// <summary>
        /// Typed as an interface. Deserializing into it needs type info or a converter, because
        /// Json.NET cannot create an interface.
        /// </summary>
        public MainProfileInterface mainProfile { get; set; }
        /// <summary>
        /// Written out using its runtime type. Read back by Json.NET, it comes in as a JToken.
        /// </summary>
        public object predictionResult { get; set; }
    }

}
