/*
 * Stores a refresh token issued to a subject for a client, with issue and expiry times in UTC and
 * the required protected ticket text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GARDANIX.Web.Entities
{
    public class RefreshToken
    {
        [Key]
        public string Id { get; set; }

        [Required]
        [MaxLength(50)]
        public string Subject { get; set; }

        /// <summary>
        /// Limited to 50 characters.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string ClientId { get; set; }

        public DateTime IssuedUtc { get; set; }

        public DateTime ExpiresUtc { get; set; }

        [Required]
        public string ProtectedTicket { get; set; }
    }
}
