/*
 * Plain data holder describing a user: identity fields, role names, numeric role with its text,
 * login state and the list of role values that may be assigned.
 */
using System.Collections.Generic;

namespace GARDANIX.Web.DataLayer
{
    public class UserInfo
    {
        public string userID { get; set; }
        public string fullName { get; set; }
        public string userName { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public IList<string> roles { get; set; }
        public int userRole { get; set; }
        public string userRoleText { get; set; }
        public bool loggedIn { get; set; }       
        public List<int> validRoleList { get; set; }
    }

}
