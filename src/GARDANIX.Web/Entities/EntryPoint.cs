/*
 * A named entry with a description, keyed by Name; the empty constructor lets it be created before
 * its properties are set.
 */
using System.ComponentModel.DataAnnotations;

namespace GARDANIX.Web.Entities
{
    public class EntryPoint
    {
        [Key]
        public string Name { get; set; }
        public string Description { get; set; }

        public EntryPoint() { }

        public EntryPoint(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }
}
