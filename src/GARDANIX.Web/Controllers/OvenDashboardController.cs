/*
 * Shows the dashboard for one oven, passing its ID and the refresh interval from ConfigModel to
 * the view, or sends the browser to the site root when no oven ID is given.
 */
using GARDANIX.Web.Models.Business;
using System;
using System.Web;
using System.Web.Mvc;

namespace GARDANIX.Web.Controllers
{
    public class OvenDashboardController : Controller
    {
        // GET: OvenDashboard
        public ActionResult Index(string ovenID)
        {
            // The refresh interval is read before the ID check, so ConfigModel is opened and
            // disposed even for requests that end in the redirect.
            using (var config = new ConfigModel())
            {
                ViewBag.deltaTimeToRefresh = config.GetDeltaTimeToRefresh();
            }

            if (string.IsNullOrEmpty(ovenID))
            {
                return Redirect("/");
            }
            ViewBag.ovenID = ovenID;
            return View();
        }
    }
}
