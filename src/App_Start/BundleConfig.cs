namespace GARDANIX.Web
{
    public class BundleConfig
    {
        /// <summary>The licence dongle is always checked.</summary>
        public static readonly bool ENABLE_DONGLE = true;
    }
}
