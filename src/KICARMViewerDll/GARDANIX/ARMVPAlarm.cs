namespace KICARMViewerDll.GARDANIX
{
    public class ARMVPAlarm
    {
        /// <summary>The colour of a live oven; EQUIPMENT is an alarm of the oven itself (board or conveyor), not of the PWI.</summary>
        public enum eVPAlarmColor
        {
            Green = 0,
            Yellow = 1,
            Red = 2,
            Grey = 3,
            EQUIPMENT = 4
        }
    }
}
