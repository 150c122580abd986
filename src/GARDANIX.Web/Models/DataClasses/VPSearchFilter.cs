/*
 * Entity Framework entity mapped to the SearchFilter table, storing a user's named filter with its
 * required data, a share name, a favourite flag and a timestamp in Unix seconds.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GARDANIX.Web.Models.DataClasses
{
    [Table("SearchFilter")]
    public class VPSearchFilter
    {
        public enum FilterTypeEnum { None = 0, SearchFilter = 1 }

        [Key]
        public Guid Id { get; set; }
        [Index]
        public int? FilterType { get; set; }
        [StringLength(256)]
        public String userName { get; set; }
        [StringLength(256)]
        public String filterName { get; set; }
        public Int64? LastModified { get; set; }
        public DateTime searchFilterLastModified {
            get {
                DateTime ldtLocal = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                ldtLocal = ldtLocal.AddSeconds(Convert.ToDouble(LastModified));
                return ldtLocal.ToLocalTime();
            }
        }

        [Column(TypeName = "ntext")]
        [Required]
        public string filterData { get; set; }

        public bool? IsFavorite { get; set; }
        [StringLength(256)]
        public string shareName { get; set; }
    }
}
