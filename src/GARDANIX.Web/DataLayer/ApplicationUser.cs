using System.Collections.Generic;
using Microsoft.AspNet.Identity.EntityFramework;

namespace GARDANIX.Web.DataLayer
{
    // You can add profile data for the user by adding more properties to your ApplicationUser class, please visit http://go.microsoft.com/fwlink/?LinkID=317594 to learn more.
    public class ApplicationUser : IdentityUser
    {
        public string FullName { set; get; }
        public string ProfileImage { get; set; }
        /// <summary>
        /// Virtual so Entity Framework can lazy-load these tokens when first read.
        /// </summary>
        public virtual ICollection<RememberMeToken> RememberMeTokens { get; set; }
    }

}
