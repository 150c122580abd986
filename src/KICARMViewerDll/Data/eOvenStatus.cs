namespace KICARMViewerDll.Data
{
    /// <summary>Whether the oven PC reports on the oven (GARDANIXLiveOven.liveOvenStatus).</summary>
    public enum eOvenStatus
    {
        RUNNING = 0,
        OFFLINE = 1,
        UNKNOWN = 2
    }
}
