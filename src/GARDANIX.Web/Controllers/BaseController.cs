/*
 * Gives API controllers a shared repository and a way to find the calling user: first by the
 * identity name, then, if that finds nothing and remember-me is enabled for the request, by the id
 * read from the remember-me cookie data.
 */
using GARDANIX.Web.DataLayer;
using System;
using System.Web.Http;
using System.Threading.Tasks;
using Ocp.Authorization.RememberMe;

namespace GARDANIX.Web.Controllers
{
    public class BaseController : ApiController
    {
        protected GardanixRepository _repo;

        public BaseController()
        {
            // Each controller instance builds its own repository.
            this._repo = new GardanixRepository();
        }

        protected async Task<ApplicationUser> GetAuthUser()
        {
            string userName = this.User.Identity.Name;

            ApplicationUser user = await _repo.FindUserByName(userName);

            // User could not be filled by form authorization. Check remember me mechanism
            if ((user == null) && RememberMeManager.Instance.CheckEnabled(Request))
            {
                string id, token;
                RememberMeManager.Instance.FetchTokenInfo(Request, out id, out token);
                if (token != null)
                {
                    user = await _repo.FindUserByIdAsync(id);
                }
            }

            // Null when neither lookup finds a user.
            return user;
        }



    }
}
