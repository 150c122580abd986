/*
 * Maps the UserSetting table: one row per user name, holding that user's settings and task notes
 * as ntext text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GARDANIX.Web.Entities
{
    [Table("UserSetting")]
    public class UserSetting
    {
        /// <summary>
        /// The user name is the sole key, so each user has one settings row.
        /// </summary>
        [Key, Column(Order = 0), StringLength(256)]
        public string userName { get; set; }
        [Column(TypeName = "ntext")]
        public string settingData { get; set; }
        [Column(TypeName = "ntext")]
        public string taskNoteData { get; set; }
    }
}
