/*
 * Maps one row of the BackupDatabaseHistory table, recording a named backup, who created it and
 * when, its settings text, and a soft-delete flag with the deleting user and time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GARDANIX.Web.Entities
{
    [Table("BackupDatabaseHistory")]
    public class BackupDatabaseInfo
    {
        /// <summary>
        /// The backup name alone is the key, so two backups cannot share a name.
        /// </summary>
        [Key, Column(Order = 0), StringLength(256)]
        public string backupName { get; set; }
        public DateTime dateCreated { get; set; }
        [StringLength(256)]
        public string userName { get; set; }
        [Column(TypeName = "ntext")]
        public string dataSetting { get; set; }
        public bool deleted { get; set; }
        /// <summary>
        /// Non-nullable, so a row that is not deleted still stores some date here.
        /// </summary>
        public DateTime dateDeleted { get; set; }
        [StringLength(256)]
        public string userDeleted { get; set; }
    }
}
