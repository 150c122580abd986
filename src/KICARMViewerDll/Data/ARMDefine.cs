namespace KICARMViewerDll.Data
{
    /// <summary>The values that stand for "nothing measured" in a live oven.</summary>
    public static class ARMDefine
    {
        /// <summary>No board has given a PWI yet.</summary>
        public const float NO_PWI_RECORDED = -1000;

        /// <summary>Too few boards for a Cpk.</summary>
        public const float NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK = -1000000;
    }
}
