/*
 * Describes a file name by its prefix and suffix, plus flags choosing whether product name, oven
 * name and date-time are included.
 */
using System.Xml.Serialization;

namespace GARDANIX.Web.Models.DataClasses
{
    public class LDOFileNameFormat
    {
        public string Prefix { get; set; }
        public bool IsHaveProductName { get; set; }
        public bool IsHaveOvenName { get; set; }
        public bool IsHaveDateTime { get; set; }
        public string Suffix { get; set; }
    }
}
