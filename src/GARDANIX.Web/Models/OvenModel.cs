namespace GARDANIX.Web.Models
{
    /// <summary>An oven as the oven search matches it against the search text.</summary>
    public class OvenModel
    {
        public string Name { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// The zone counts are strings, like the other fields, so the text search matches them as
        /// text.
        /// </summary>
        public string HeatedZones { get; set; }
        public string CoolingZones { get; set; }
    }
}
