/*
 * Maps the RoleEntryPoints table, which pairs a role name with an entry point name to record which
 * entry points a role may use.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GARDANIX.Web.Entities
{
    [Table("RoleEntryPoints")]
    public class RoleEntryPoint
    {
        /// <summary>
        /// The two-column key means each role and entry point pair is stored at most once.
        /// </summary>
        [Key, Column(Order = 0)]
        public string RoleName { get; set; }
        [Key, Column(Order = 1)]
        public string EntryPointName { get; set; }

        /// <summary>
        /// Entity Framework needs a parameterless constructor to build rows read from the database.
        /// </summary>
        public RoleEntryPoint() { }

        public RoleEntryPoint(string roleName, string entryPointName)
        {
            RoleName = roleName;
            EntryPointName = entryPointName;
        }
    }
}
