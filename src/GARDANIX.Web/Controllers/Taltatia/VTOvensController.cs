/*
 * Serves api/vtovens endpoints for searching ovens, listing oven data records and deleting the
 * data of chosen ovens. SearchOvens reads filter lists and a searchText from the body, passes them
 * to _searchOvens, asks _getOvenFilters for the filter options, and returns the matches with their
 * count. GetAllOvens and DeleteOvenDatas each work through a GARDANIXOvenMachineManager in a using
 * block. A successful delete then calls VTARMViewerController.UpdateOvenFromDatabase and
 * DashboardHub.SendRecentProfileList. Results reach the client through the inherited returnObject
 * or returnMessage and CreateActionResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Http;
using GARDANIX.Web.Models;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GARDANIX.Web.Controllers.Taltatia {
    [Authorize]
    [RoutePrefix("api/vtovens")]
    public class VTOvensController : BaseApiController {
        /// <summary>
        /// The body must hold a filter object; a null body or a missing filter makes the indexers
        /// throw, and the catch turns that into an error response.
        /// </summary>
        [HttpPost]
        [Route("searchOvens")]
        [AccessPermission("SearchOvens")]
        public IHttpActionResult SearchOvens(JObject obj) {
            if (!PrepareBeforeCallWebApi(true)) {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: searchOvens", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try {
                string searchText = "";
                if (obj["filter"]["searchText"] != null) {
                    searchText = obj["filter"]["searchText"].ToString();
                }
                var makes = new List<string>();
                var models = new List<string>();
                var ovens = new List<string>();
                if (obj["filter"]["ovens"] != null) {
                    // Each filter list is an array of objects, and only their text property is
                    // kept. For example, [{"text":"A"},{"text":"B"}] adds "A" and "B"; an item
                    // without text adds null.
                    ovens.AddRange(obj["filter"]["ovens"].Children().Select(oven => (string) oven["text"]));
                }
                if (obj["filter"]["makes"] != null) {
                    makes.AddRange(obj["filter"]["makes"].Children().Select(make => (string) make["text"]));
                }
                if (obj["filter"]["models"] != null) {
                    models.AddRange(obj["filter"]["models"].Children().Select(model => (string) model["text"]));
                }
                var ovenList = _searchOvens(ovens, makes, models, searchText);
                List<string> tempOvens = null;
                List<string> tempMakes = null;
                List<string> tempModels = null;
                // The three lists start as null and are passed by ref so _getOvenFilters can
                // replace them with the option lists used in filterList.
                _getOvenFilters(ref tempOvens, ref tempMakes, ref tempModels);
                returnObject = new {
                    listOvens = ovenList,
                    filterList = new {
                        ovens = tempOvens.Select(c => new {text = c}),
                        makes = tempMakes.Select(c => new {text = c}),
                        models = tempModels.Select(c => new {text = c})
                    },
                    filterCount =  new {
                        listOvens = ovenList.Count()
                    }
                };
            }
            catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Runs the shared preparation check and then answers 200 OK with no body; the POST and
        /// DELETE actions below follow the same pattern.
        /// </summary>
        [HttpPut]
        [Route("")]
        public IHttpActionResult updateOven() {
            if (!PrepareBeforeCallWebApi(true)) {
                return CreateActionResult();
            }
            return Ok();
        }

        [HttpPost]
        [Route("")]
        public IHttpActionResult addOven() {
            if (!PrepareBeforeCallWebApi(true)) {
                return CreateActionResult();
            }
            return Ok();
        }

        [HttpDelete]
        [Route("")]
        public IHttpActionResult deleteOven() {
            if (!PrepareBeforeCallWebApi(true)) {
                return CreateActionResult();
            }
            return Ok();
        }

        public void _getOvenFilters(ref List<string> ovens, ref List<string> makes, ref List<string> models) {

        }

        /// <summary>
        /// Keeps an oven when any of its Name, Make, Model, HeatedZones or CoolingZones values,
        /// found by reflection and turned into text, contains searchText, ignoring case. An empty
        /// searchText matches any oven with at least one of these values set, because IndexOf of ""
        /// is 0.
        /// </summary>
        public List<OvenModel> _searchOvens(List<string> ovensName, List<string> ovensMake, List<string> ovensModel, string searchText) {
            returnMessage = DEFAULT_ERROR_TEXT;
            List<OvenModel> ovens = null;
            try {
                var allCols = typeof(OvenModel).GetProperties();
                var validCols = new[] { "Name", "Make", "Model", "HeatedZones", "CoolingZones" };
                ovens = ovens.Where(x => allCols
                        .Any(p => validCols.Contains(p.Name) && p.GetValue(x, null) != null && p.GetValue(x, null).ToString().IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            }
            catch (GARDANIXDataStructure.GARDANIXException gardanix) {
                ovens = null;
                returnMessage = CreateError(gardanix);
            }
            catch (Exception ex) {
                ovens = null;
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return ovens;
        }

        #region Area OvenManagement

        /// <summary>
        /// The response is deflate-compressed, and the route is spelled GetAllOvels, so clients
        /// must call that exact path.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("GetAllOvels")]
        public IHttpActionResult GetAllOvens() {
            if (!PrepareBeforeCallWebApi(true)) {
                return CreateActionResult();
            }
            using (GARDANIXOvenMachineManager manager = new GARDANIXOvenMachineManager()) {
                returnObject = new {
                    listData = manager.GetOvenDataManagements()
                };
            }
            return CreateActionResult();
        }

        [HttpPost]
        [Route("DeleteOvenDatas")]
        public IHttpActionResult DeleteOvenDatas(JObject obj) {
            if (!PrepareBeforeCallWebApi(true)) {
                return CreateActionResult();
            }
            // A null body returns without setting returnObject or returnMessage.
            if (obj == null) {
                return CreateActionResult();
            }
            if (obj["listData"] != null) {
                // listData is turned back into JSON text and read as OvenDataManagement items, and
                // only their OvenID values are used. A listData sent as JSON null becomes the
                // empty string, which deserializes to null.
                List<OvenDataManagement> listObj = JsonConvert.DeserializeObject<List<OvenDataManagement>>(obj["listData"].ToString());
                if (listObj != null) {
                    using (GARDANIXOvenMachineManager manager = new GARDANIXOvenMachineManager()) {
                        var listOvenIds = listObj.Select(x => x.OvenID).ToList();
                        manager.DeleteDatasOfOvens(listOvenIds);
                    }
                    // These two calls run only after the manager is disposed, that is, after
                    // DeleteDatasOfOvens has returned.
                    VTARMViewerController.UpdateOvenFromDatabase();
                    GARDANIX.Web.Hubs.DashboardHub.SendRecentProfileList();
                    returnObject = OK_TEXT;
                } else {
                    // Reached when listData is present but deserializes to null; if listData is
                    // missing, neither returnObject nor returnMessage is set.
                    returnMessage = "PARA_IS_NULL";
                }
            }

            return CreateActionResult();
        }
        #endregion
    }
}
