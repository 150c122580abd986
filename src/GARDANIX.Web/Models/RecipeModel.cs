namespace GARDANIX.Web.Models
{
    /// <summary>A recipe row of the recipe search: the properties its text search looks in.</summary>
    public class RecipeModel
    {
        public string Product { get; set; }
        public string ProcessWindow { get; set; }
        public string OvenID { get; set; }
        /// <summary>
        /// The date is kept as text so the recipe text search can match it.
        /// </summary>
        public string LastModifiedString { get; set; }
    }
}
