/*
 * Describes one auto-backup failure record; the constructor gives each new instance a fresh GUID,
 * which the error log later uses to find and remove it.
 */
using System;

namespace GARDANIX.Web.Models.Business
{
    public class AutoBackupError
    {
        public Guid GUID { get; set; }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public int Status { get; set; }
        public DateTime EventTime { get; set; }
        public string UserName { get; set; }

        public AutoBackupError()
        {
            GUID = Guid.NewGuid();
        }
    }
}
