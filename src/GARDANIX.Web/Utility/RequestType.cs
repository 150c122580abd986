namespace GARDANIX.Web.Utility
{
    /// <summary>The page sizes of the profile searches that serve one kind of request.</summary>
    public static class RequestType
    {
        /// <summary>A profile statistic (MES) reads the first profile found only.</summary>
        public const int PROFILESTATISTIC = 1;
    }
}
