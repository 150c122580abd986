namespace KICARMViewerDll.Data
{
    /// <summary>The alarm of a live oven (GARDANIXLiveOven.alarmID), as the oven PC sends it.</summary>
    public enum eOvenAlarm
    {
        NO_ALARM = 0,
        VP_ALARM = 1,
        DIFFERENT_PRODUCT_LENGTH_FAILURE = 2,
        DIFFERENT_PRODUCT_LENGTH_FAILURE2 = 3,
        LOST_BOARD_FAILURE = 4,
        BASELINE_PROFILE_EXPIRED = 5,
        TEMPERATURE_PROFILING = 6,
        NOT_ONLINE = 7
    }
}
