/*
 * Describes a registered OAuth client, with its key, required secret, display name, application
 * type, active flag, refresh-token lifetime and allowed origin.
 */
using System.ComponentModel.DataAnnotations;

namespace GARDANIX.Web.Entities
{
    public class Client
    {
        /// <summary>
        /// String key supplied by the caller, not generated by the database.
        /// </summary>
        [Key]
        public string Id { get; set; }

        [Required]
        public string Secret { get; set; }

        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        public ApplicationTypes ApplicationType { get; set; }

        public bool Active { get; set; }

        public int RefreshTokenLifeTime { get; set; }

        [MaxLength(100)]
        public string AllowedOrigin { get; set; }
    }
}
