namespace GARDANIX.Web.Models
{
    public class Constants
    {
        /// <summary>The rows of a page of the production-run and barcode searches.</summary>
        public const int PAGE_SIZE50 = 50;
    }
}
