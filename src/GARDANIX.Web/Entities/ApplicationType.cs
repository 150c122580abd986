namespace GARDANIX.Web.Entities
{
    /// <summary>
    /// Represents the application type:
    /// * javasript applications (JS)
    /// * native confidential applications
    /// </summary>
    public enum ApplicationTypes
    {
        /// <summary>
        /// Explicit values keep the numbers fixed if members are reordered.
        /// </summary>
        JavaScript = 0,
        NativeConfidential = 1
    };
}
