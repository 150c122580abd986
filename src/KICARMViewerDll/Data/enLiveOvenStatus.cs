namespace KICARMViewerDll.Data
{
    /// <summary>The values of GARDANIXLiveOven.liveOvenStatus, as int constants (it is an int).</summary>
    public static class enLiveOvenStatus
    {
        public const int RUNNING = (int)eOvenStatus.RUNNING;
    }
}
