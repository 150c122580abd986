/*
 * Maps the LDOSettingForSystem table: one text settings blob for each system ID, which is the only
 * key column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GARDANIX.Web.Entities
{
    [Table("LDOSettingForSystem")]
    public class LDOSettingForSystem
    {
        [Key, Column(Order = 0), StringLength(256)]
        public string ldoSystemID { get; set; }

        [Column(TypeName = "ntext")]
        public string settingData { get; set; }
    }
}
