/*
 * NOT_CONFIRM is 0, the value of an unset AUTO_BACKUP_STATUS.
 */
namespace GARDANIXErrorManager
{
    public static class DBBusinessConstants
    {
        public enum AUTO_BACKUP_STATUS
        {
            NOT_CONFIRM = 0
        }
    }
}
