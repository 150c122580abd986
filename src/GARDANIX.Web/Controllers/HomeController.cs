/*
 * Serves the site's login page and reads the summary and detail database names from an XML config
 * file. One ReadConfig overload takes the config path from its caller. The other builds the path
 * under the application root and so needs a live request context. BrowserDetect fills ViewBag with
 * values from a fresh InputData, then returns 1 or 0 from the request's browser capabilities.
 */
using GARDANIX.Web.Models.Business;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ocp.Authorization.RememberMe;
using GARDANIXFileIO;
using GARDANIXFileIO.Config;
using MigrationData;
using MigrationData.Config;

namespace GARDANIX.Web.Controllers
{
    public class HomeController : Controller
    {
        public static string _detailDBName = "";
        public static string _summaryDBName = "";

        /// <summary>
        /// Show login form of web-site
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// The query argument is ignored; the request gets the same view as Index.
        /// </summary>
        public ActionResult Facebook(string query)
        {
            return View("Index");
        }

        /// <summary>
        /// Returns 0 when the browser list has fewer than three entries. Otherwise, if the third
        /// entry is not "webkit", it returns 0 for versions below 47. Examples: a third entry of
        /// "webkit" returns 1 at any version; any other third entry returns 0 at version 46 and 1
        /// at version 47.
        /// </summary>
        int BrowserDetect()
        {
            InputData inp = new InputData();
            #region raw data
            ViewBag.factory = inp.FactoryName;
            ViewBag.ovenManufacturer = inp.OvenManufacturerName;
            ViewBag.ovenModel = inp.ModelName;
            ViewBag.ovenSerialNumber = inp.OvenSerialNumber;
            #endregion

            HttpBrowserCapabilitiesBase browser = Request.Browser;

            double bVersion;
            // If the version string does not parse, bVersion stays 0, so any browser whose third
            // entry is not "webkit" then returns 0.
            Double.TryParse(browser.Version, out bVersion);

            #region rule
            if (browser.Browsers.Count < 3) return 0;
            if (!browser.Browsers[2].ToString().Equals("webkit") && bVersion < 47) return 0;
            #endregion

            return 1;
        }

        /// <summary>
        /// Reads both names from the TAG_DBCONFIG section of the file at logPath and opens the file
        /// once for both reads.
        /// </summary>
        public static void ReadConfig(string logPath, out string detailDBName, out string summaryDBName)
        {
            GARDANIXFileIO.Config.XMLConfig XmlConfig = new XMLConfig(logPath, GARDANIXFileIO.Properties.IOResource.TAG_KICCONFIG);

            summaryDBName = XmlConfig.ReadConfig(GARDANIXFileIO.Properties.IOResource.TAG_DBCONFIG, GARDANIXFileIO.Properties.IOResource.TAG_SUMNAME);

            detailDBName = XmlConfig.ReadConfig(GARDANIXFileIO.Properties.IOResource.TAG_DBCONFIG, GARDANIXFileIO.Properties.IOResource.TAG_DETAILNAME);
        }

        public void ReadConfig(out string detailDBName, out string summaryDBName)
        {
            // MapPath("~/") resolves the site root, so the file looked for is
            // Log/GARDANIXConfig.kiccfg under the deployed application. This uses HttpContext, so
            // it only works inside a request.
            var gardanixConfigPath = System.IO.Path.Combine(HttpContext.Server.MapPath("~/"), "Log", "GARDANIXConfig.kiccfg");

            GARDANIXFileIO.Config.XMLConfig XmlConfig = new XMLConfig(gardanixConfigPath, GARDANIXFileIO.Properties.IOResource.TAG_KICCONFIG);

            summaryDBName = XmlConfig.ReadConfig(GARDANIXFileIO.Properties.IOResource.TAG_DBCONFIG, GARDANIXFileIO.Properties.IOResource.TAG_SUMNAME);

            detailDBName = XmlConfig.ReadConfig(GARDANIXFileIO.Properties.IOResource.TAG_DBCONFIG, GARDANIXFileIO.Properties.IOResource.TAG_DETAILNAME);
        }
    }
}
