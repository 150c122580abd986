/*
 * Maps the type code of a run event to the colour it gives the run summary, using one switch over
 * GARDANIXEventType that sorts the listed events into FINE, WARNING, ALARM or IDLE.
 */
using KICARMViewerDll.Data;

namespace KICARMViewerDll.GARDANIX
{
    public class VPAlarm
    {
        /// <summary>The colour an event gives a run; UNKNOWN: the event does not change it, IDLE: the run is not producing.</summary>
        public enum eAlarmState
        {
            UNKNOWN,
            FINE,
            WARNING,
            ALARM,
            IDLE
        }

        /// <summary>The colour the event of that type (GARDANIXEventType) gives the run summary.</summary>
        public static eAlarmState FindEventColorForSummary(int eventType)
        {
            // Casting an int to the enum never fails, so a code with no named member reaches
            // default and gives UNKNOWN, just as any member not listed here does.
            switch ((GARDANIXEventType)eventType)
            {
                case GARDANIXEventType.VPDATA_STARTED:
                case GARDANIXEventType.RECOVER_FROM_SYSTEM_SHUT_DOWN:
                case GARDANIXEventType.ERROR_CODE_CLEARED:
                    return eAlarmState.FINE;
                // The out-of-spec, head-cover and hold PWI events rank below the confirmations and
                // PWI limit events further down, which give ALARM.
                case GARDANIXEventType.PWI_OUT_OF_SPEC_ALARM:
                case GARDANIXEventType.PWI_OUT_OF_SPEC_NO_BOARD_ALARM:
                case GARDANIXEventType.PWI_HEAD_COVER_IN_ALARM:
                case GARDANIXEventType.PWI_OUT_OF_SPEC_HOLD:
                    return eAlarmState.WARNING;
                case GARDANIXEventType.VPDATA_ALARM_CONFIRMATION:
                case GARDANIXEventType.LOGO_LOST_ALARM_CONFIRMATION:
                case GARDANIXEventType.VPDATA_MAXPWI:
                case GARDANIXEventType.VPDATA_MINPWI:
                case GARDANIXEventType.VPDATA_NOMINALPWI:
                case GARDANIXEventType.VPDATA_NOMINALALARMPWI:
                case GARDANIXEventType.VPDATA_MAXALARMPWI:
                case GARDANIXEventType.VPDATA_MINALARMPWI:
                case GARDANIXEventType.LOCAL_ALARM_CONFIRMATION:
                case GARDANIXEventType.ETPU_ALARM_CONFIRMATION:
                case GARDANIXEventType.ERROR_CODE:
                    return eAlarmState.ALARM;
                // Stopping, pausing and the end of sampling all give IDLE, and VPDATA_STARTED
                // above gives FINE again.
                case GARDANIXEventType.VPDATA_STOPPED:
                case GARDANIXEventType.VPDATA_SAMPLING_ENDED:
                case GARDANIXEventType.VPDATA_PAUSED:
                    return eAlarmState.IDLE;
                default:
                    return eAlarmState.UNKNOWN;
            }
        }
    }
}
