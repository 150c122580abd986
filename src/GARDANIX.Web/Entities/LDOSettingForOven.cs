/*
 * Maps the LDOSettingForOven table, which stores global and lane-specific settings as text for
 * each lane of an oven on a given PC.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GARDANIX.Web.Entities
{
    [Table("LDOSettingForOven")]
    public class LDOSettingForOven
    {
        /// <summary>
        /// Key columns ordered 0 to 2 form a composite key of pcID, ovenName and laneID, so each
        /// lane of a named oven on one PC has at most one row.
        /// </summary>
        [Key, Column(Order = 0), StringLength(256)]
        public string pcID { get; set; }
        [Key, Column(Order = 1), StringLength(256)]
        public string ovenName { get; set; }
        [Key, Column(Order = 2)]
        public int laneID { get; set; }
        /// <summary>
        /// Both setting columns are ntext, so each holds free text of any length.
        /// </summary>
        [Column(TypeName = "ntext")]
        public string globalSettingData { get; set; }

        [Column(TypeName = "ntext")]
        public string settingData { get; set; }
    }
}
