/*
 * Holds registration fields for an account; nothing here validates them, including the integer
 * UserRole.
 */
namespace GARDANIX.Web.Models
{
    public class RegistrationModel
    {
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public int UserRole { get; set; }
    }
}
