/*
 * Exposes authorized HTTP endpoints that search, fetch, edit and save process window
 * specifications tied to solder pastes. A token-issuing call (getProcessWindowTemplate or
 * getProcessWindowSystem) builds a spec, stores it in the ASP.NET cache under a fresh GUID and
 * returns that token. Later update or save calls must send the token back with edited JSON, which
 * is looked up in the cache and applied through a short-lived ProcessWindowModel. The handlers
 * share the static solderPasteManager, the application cache and the inherited returnMessage and
 * returnObject fields, which they fill before returning CreateActionResult().
 */
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using GARDANIX.Web.Models.DataStructureWrapper;
using GARDANIX.Web.Models.NotDataStructure;
using System.Reflection;
using System;
using Microsoft.AspNet.Identity;
using GARDANIX.Web.DataLayer;
using Microsoft.AspNet.Identity.EntityFramework;
using GARDANIXDataStructure;
using GARDANIX.Web.Models;
using System.Collections.Generic;
using GARDANIX.Web.Models.Taltatia;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.JSONCore;
using GARDANIXUtility;
using GARDANIXFileIO;
using Log = GARDANIXFileIO.Log;

namespace GARDANIX.Web.Controllers.Taltatia
{
    [Authorize]
    [RoutePrefix("api/vtprocesswindows")]
    public class VTProcessWindowsController : BaseApiController
    {

        #region Menber

        /// <summary>
        /// Static, so one instance is shared by every request and every controller instance; it is
        /// not assigned here, and the search and template endpoints read it.
        /// </summary>
        public static SolderPaste solderPasteManager;
        /// <summary>
        /// Declared with new, so it hides the base class member of the same name rather than
        /// overriding it.
        /// </summary>
        public new static bool isWebEnvironment = true;

        #endregion

        #region API

        [HttpPost]
        [Route("getProcessWindowSystemList")]
        [AccessPermission("GetProcessWindowSystemList")]
        public IHttpActionResult GetProcessWindowSystemList()
        {
            // The boolean result is ignored here, unlike the other handlers, which stop early when
            // preparation fails.
            PrepareBeforeCallWebApi(true);
            return CreateActionResult();
        }

        /// <summary>
        /// Search ProcessWindowSpecs
        /// </summary>
        [HttpPost]
        [Route("searchProcessWindows")]
        [AccessPermission("SearchProcessWindowSystems")]
        public IHttpActionResult SearchProcessWindowSystems(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            // Tracing is written only when IS_GET_LOG is on, to a file under the application base
            // directory.
            if (IS_GET_LOG) Log.LogFile.WriteLog("HTTP Post: searchProcessWindows", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try
            {
                // The body must contain filter.searchText; a missing filter object raises an
                // exception that the general catch turns into an error response.
                string searchText = obj["filter"]["searchText"].ToString();
                List<string> processWindowNames = new List<string>();
                if (obj["filter"]["processWindows"] != null)
                    processWindowNames.AddRange(obj["filter"]["processWindows"].Children().Select(processWindow => (string)processWindow["text"]));
                List<string> solderPasteNames = new List<string>();
                if (obj["filter"]["solderPastes"] != null)
                    solderPasteNames.AddRange(obj["filter"]["solderPastes"].Children().Select(solderPaste => ((string)solderPaste["text"]).Trim()));
                var data = _searchProcessWindowSystems(processWindowNames, solderPasteNames, searchText);
                if (data != null)
                {
                    // Besides the matches, the response carries every solder paste name known to
                    // the shared manager as filter options, plus the match count.
                    returnObject = new { data = data, filter = new { solderPastes = solderPasteManager.LsSolderPasteName.Select(c => new { value = c }), }, total = data.Count(), };
                }
            }
            catch (GARDANIXException kx)
            {
                returnMessage = CreateError(kx);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Returns null on failure, with the error placed in returnMessage, so callers test for
        /// null before building a response.
        /// </summary>
        public List<ProcessWindowViewModel> _searchProcessWindowSystems(List<string> processWindowNames, List<string> solderPasteNames, string searchText)
        {
            // Starts from the default error text so a caller that sees null still has a message.
            returnMessage = DEFAULT_ERROR_TEXT;
            List<ProcessWindowViewModel> result = null;
            // An empty selection list is normalized to null, so "nothing selected" and "not sent"
            // end up in the same state.
            if ((processWindowNames != null) && (processWindowNames.Count == 0))
                processWindowNames = null;
            if ((solderPasteNames != null) && (solderPasteNames.Count == 0))
                solderPasteNames = null;
            try
            {
                UserManager<ApplicationUser> um = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new GardanixContext(GardanixContext.GetLoginDBConnectionString())));

                // Every public property of the view model is a search column.
                PropertyInfo[] allCols = typeof(ProcessWindowViewModel).GetProperties();

                // A row is kept if any non-null property, converted to a string, contains
                // searchText regardless of case; "abc" matches a value of "xABCy".
                result = result.Where(x => allCols.Any(p =>
                        (p.GetValue(x, null) != null) &&
                        (p.GetValue(x, null).ToString().IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    )).ToList();

            }

            catch (GARDANIXException kx)
            {
                // Clearing the result on failure keeps partial data from being returned alongside
                // an error.
                result = null;
                returnMessage = CreateError(kx);
            }
            catch (Exception ex)
            {
                result = null;
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return result;
        }
        [HttpPost]
        [Route("getProcessWindowTemplate")]
        [AccessPermission("GetProcessWindowTemplate")]
        public IHttpActionResult GetProcessWindowTemplate(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();            
            try
            {
                // A blank spec is always created first, so a request with an empty solderPasteName
                // still gets a usable spec and token.
                ProcessWindowSpecInterface processWindowSpec = GARDANIXPredictionCrossPlatform.CPFProcessWindowSpec.CreateProcessWindowSpec(12, 2);
                if (!String.IsNullOrEmpty(obj["solderPasteName"].ToString()))
                {
                    string solderPasteName = obj["solderPasteName"].ToString();
                    // The spec is passed by ref, so the manager may replace the instance; the null
                    // check below covers the case where it comes back empty.
                    solderPasteManager.getProcessWindowTemplate(solderPasteName, ref processWindowSpec);
                }
                
                if (processWindowSpec != null)
                {
                    // A new GUID per call gives each editing session its own cache entry; the
                    // client must send this token to the update and save endpoints.
                    string newProfileToken = Guid.NewGuid().ToString();
                    System.Web.HttpContext.Current.Cache[newProfileToken] = processWindowSpec;

                    returnObject = new
                    {
                        token = newProfileToken,
                        processWindowSpec = processWindowSpec,
                    };
                }
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }


        [HttpPost]
        [Route("getProcessWindowSystem")]
        [AccessPermission("GetProcessWindowSystem")]
        public IHttpActionResult GetProcessWindowSystem(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            try
            {
                string processWindowSystemName = obj["processWindowSystemName"].ToString();
                
                // Defaults to true when the request omits isRPIProfile.
                bool isRPIProfile = true;
                if (obj["isRPIProfile"] != null)
                {
                    isRPIProfile = (bool)obj["isRPIProfile"];
                }
                // The model is disposed at the end of the request, and each use here calls
                // InitUserSetting with the signed-in user name before any other call.
                using (ProcessWindowModel processWindowModel = new ProcessWindowModel())
                {
                    processWindowModel.InitUserSetting(User.Identity.Name);
                    ProcessWindowSpecInterface processWindowSpec = processWindowModel.GetProcessWindowSystemStructure(processWindowSystemName);
                    string newProfileToken = Guid.NewGuid().ToString();
                    // The cache keeps the spec object itself, while the response gets a separate
                    // JObject copy.
                    System.Web.HttpContext.Current.Cache[newProfileToken] = processWindowSpec;
                    JObject processWindowSpecJObject = JObject.FromObject(processWindowSpec);
                    // Unit conversion is applied only to that JObject copy, so the cached spec
                    // keeps its original values for later edits.
                    processWindowModel.ConvertProcessWindowUnit(processWindowSpecJObject, isRPIProfile);
                    returnObject = new
                    {
                        token = newProfileToken,
                        processWindowSpec = processWindowSpecJObject,
                    };
                }
            }
            catch (GARDANIXException kx)
            {
                returnMessage = CreateError(kx);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        [HttpPut]
        [Route("")]
        [AccessPermission("UpdateProcessWindow")]
        public IHttpActionResult UpdateProcessWindow(JObject obj)
        {
            // This and the following edit handlers return Ok or BadRequest directly, using
            // returnMessage as the body, rather than going through CreateActionResult.
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();

            bool checkStatus = false;
            returnMessage = DEFAULT_ERROR_TEXT;

            // The token is read before any other check, so the body must contain it.
            string token = obj["token"].ToString();
            JSONProcessWindowSpec jsonProcessWindowSpec = null;
            if (obj["processWindowSpec"] != null)
            {
                try
                {
                    // A deserialization failure records the error and leaves the spec null, so the
                    // handler ends with BadRequest carrying that error.
                    jsonProcessWindowSpec = obj["processWindowSpec"].ToObject<JSONProcessWindowSpec>();
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }

            if (jsonProcessWindowSpec != null)
            {
                // An unknown or expired token yields null, reported as "No Profile is Cached".
                ProcessWindowSpecInterface processWindowSpec = (ProcessWindowSpecInterface)System.Web.HttpContext.Current.Cache[token];
                if (processWindowSpec != null)
                {
                    try
                    {
                        using (ProcessWindowModel processWindowModel = new ProcessWindowModel())
                        {
                            processWindowModel.InitUserSetting(User.Identity.Name);
                            // The JSON edits are applied to the spec taken from the cache under
                            // the client's token.
                            processWindowModel.PutProcessWindowSpecToProfileFromJSON(ref processWindowSpec, jsonProcessWindowSpec);
                        }

                        // The MSDTC service is checked after the edits are applied and before
                        // success is reported; an exception while starting it lands in the catch,
                        // and the request then reports an error.
                        if (!IsMSDTCRunning())
                        {
                            StartMSDTC();
                        }

                        returnMessage = "Edit ProcessWindow successful";
                        checkStatus = true;
                    }
                    catch (GARDANIXException kx)
                    {
                        returnMessage = CreateError(kx);
                    }
                    catch (Exception ex)
                    {
                        returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                    }
                }
                else
                {
                    returnMessage = "No Profile is Cached";
                }
            }
            // checkStatus is set only on the full success path, so every other outcome returns
            // BadRequest with the last message written.
            return ((checkStatus) ? (IHttpActionResult)Ok(returnMessage) : BadRequest(returnMessage));
        }

        [HttpPost]
        [Route("")]
        [AccessPermission("AddProcessWindow")]
        public IHttpActionResult AddProcessWindow(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();

            bool checkStatus = false;
            returnMessage = DEFAULT_ERROR_TEXT;

            string token = obj["token"].ToString();
            JSONProcessWindowSpec jsonProcessWindowSpec = null;
            if (obj["processWindowSpec"] != null)
            {
                try
                {
                    jsonProcessWindowSpec = obj["processWindowSpec"].ToObject<JSONProcessWindowSpec>();
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }

            if (jsonProcessWindowSpec != null)
            {
                // Validation order is the process window name first, then the solder paste name,
                // then the cached spec, so only the first failure is reported.
                if (String.IsNullOrEmpty(jsonProcessWindowSpec.processSpecName))
                {
                    returnMessage = "Process Window Name can't be null or empty";
                }
                else if (String.IsNullOrEmpty(jsonProcessWindowSpec.solderPasteSpecName))
                {
                    returnMessage = "Solder Paste Name can't be null or empty";
                }
                else
                {

                    ProcessWindowSpecInterface processWindowSpec = (ProcessWindowSpecInterface)System.Web.HttpContext.Current.Cache[token];
                    if (processWindowSpec == null)
                    {
                        returnMessage = "No Profile is Cached";

                    }
                }
            }
            return ((checkStatus) ? (IHttpActionResult)Ok(returnMessage) : BadRequest(returnMessage));
        }

        [HttpDelete]
        [Route("")]
        [AccessPermission("DeleteProcessWindow")]
        public IHttpActionResult DeleteProcessWindow()
        {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();

            return Ok("Not implement");
        }

        [HttpPost]
        [Route("saveForProfile")]
        [AccessPermission("SaveProcessWindowForProfile")]
        public IHttpActionResult SaveProcessWindowForProfile(EditProcessWindowJSONPack editProcessWindowJSONPack)
        {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();

            int checkStatus = 0;
            returnMessage = DEFAULT_ERROR_TEXT;

            // A null body skips the lookup and leaves the default error text; otherwise the
            // token's cache entry is read as a MainProfileInterface.
            if ((editProcessWindowJSONPack != null) && ((MainProfileInterface)System.Web.HttpContext.Current.Cache[editProcessWindowJSONPack.token] == null))
            {
                returnMessage = "No Profile is Cached";
            }

            return ((checkStatus != 0) ? (IHttpActionResult)Ok(returnMessage) : BadRequest(returnMessage));
        }

        [HttpPost]
        [Route("saveForSystem")]
        [AccessPermission("SaveProcessWindowForSystem")]
        public IHttpActionResult SaveProcessWindowForSystem(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();

            bool checkStatus = false;
            returnMessage = DEFAULT_ERROR_TEXT;

            // The steps follow the update handler, except that no MSDTC check is done and a
            // GARDANIXException is formatted through the general overload.
            string token = obj["token"].ToString();
            JSONProcessWindowSpec jsonProcessWindowSpec = null;
            if (obj["processWindowSpec"] != null)
            {
                try
                {
                    jsonProcessWindowSpec = obj["processWindowSpec"].ToObject<JSONProcessWindowSpec>();
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }

            if (jsonProcessWindowSpec != null)
            {
                ProcessWindowSpecInterface processWindowSpec = (ProcessWindowSpecInterface)System.Web.HttpContext.Current.Cache[token];
                if (processWindowSpec != null)
                {
                    try
                    {
                        using (ProcessWindowModel processWindowModel = new ProcessWindowModel())
                        {
                            processWindowModel.InitUserSetting(User.Identity.Name);
                            processWindowModel.PutProcessWindowSpecToProfileFromJSON(ref processWindowSpec, jsonProcessWindowSpec);
                            // Success is flagged inside the using block, only after the put call
                            // returns without throwing.
                            checkStatus = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                    }
                }
                else
                {
                    returnMessage = "No Profile is Cached";
                }
            }
            return ((checkStatus) ? (IHttpActionResult)Ok(returnMessage) : BadRequest(returnMessage));
        }
        #endregion

        #region JsonObject

        /// <summary>
        /// Request body for saveForProfile; the cache token travels with the spec, which is carried
        /// as a raw JSON string rather than a parsed object.
        /// </summary>
        public class EditProcessWindowJSONPack
        {
            public string token { get; set; }
            public string jsonProcessWindowSpec { get; set; }
        }

        #endregion
    }
}
