/*
 * Tags for hub updates: one enum for dashboard update kinds and one for single-oven live update
 * kinds. Both start at 0.
 */
namespace GARDANIX.Web.Hubs
{
    public enum DashBoardTypeHub
    {
        LIVE_OVEN = 0,
        LIVE_OVEN_STATUS = 1,
        RECENT_PROFILE = 2,
        DONGLE_ERROR = 3,
        ERROR = 4,
        ONE_LIVE_OVEN = 5,
        RECENT_PROFILE_LIST = 6
    }

    public enum OvenSingleLiveType
    {
        DATA_ALL = 0,
        DATA_OVEN = 1,
        DETAIL_OVEN = 2,
        DONGLE_ERROR = 3,
        ERROR = 4
    }
}
