using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Caching;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GARDANIXDataStructure;
using KICXMLReader;
using GARDANIX.Web.Filters;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using EventInfo = GARDANIXDataStructure.EventInfo;
using GARDANIX.Web.Utility;
using GARDANIX.Web.Controllers.UIData;
using GARDANIXFileIO.Log;
using GARDANIXUtility;
using GARDANIXUtility.SPCChart;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIX.Web.DataLayer;
using Microsoft.AspNet.Identity;


namespace GARDANIX.Web.Controllers.Taltatia
{
    /// <summary>
    /// Controller under the api/vtVirtualProfiles prefix; Authorize covers every action except
    /// those marked AllowAnonymous, which here are createEventsDictionary, migrateVP, autoUploadVP
    /// and getVirtualProfileForQA.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/vtVirtualProfiles")]
    public class VTVirtualProfilesController : VTProfilesController
    {
        /// <summary>
        /// Request context captured once in the constructor; every cache read and write in this
        /// controller goes through this field rather than through HttpContext.Current.
        /// </summary>
        private HttpContext httpContext;
        public VTVirtualProfilesController()
        {
            httpContext = HttpContext.Current;
        }

        /// <summary>
        /// Page size used when splitting SPC chart data; for example, a run with 1200 boards yields
        /// parts of 500, 500 and 200 boards.
        /// </summary>
        private const int DEFAULT_MAX_NUMBER_OF_BOARDS_PER_PAGE = 500;
        /// <summary>
        /// Reader used by both migration endpoints, to parse the uploaded event folder and the
        /// uploaded profile file from disk.
        /// </summary>
        XMLReader m_xmlReader = new XMLReader();

        /// <summary>
        /// Deserializes the body into a VTApiRequestObject and passes it to
        /// VirtualProfileModel.SearchVPByBarcode. A malformed body sets returnMessage and skips the
        /// search, so the response carries either the search result or an error, and the using
        /// block disposes the model even when the search throws.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("searchVPByBarcode")]
        [AccessPermissionAttribute("SearchVPByBarcode")]
        public IHttpActionResult SearchVPByBarcode(JObject obj)
        {
            // When the shared pre-call check fails, the action returns at once and none of the
            // later steps run.
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            // Trace logging is optional; the log file sits under the application base directory.
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: searchVirtualProfiles", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            bool isAllow = false;

            VTApiRequestObject apiRObj = new VTApiRequestObject();
            // Parse failures are caught apart from search failures, so a body that cannot be
            // deserialized never reaches the model.
            try
            {
                apiRObj = JsonConvert.DeserializeObject<GARDANIX.Web.DataLayer.VTApiRequestObject>(obj.ToString());
                isAllow = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isAllow)
            {
                try
                {
                    using (VirtualProfileModel vpModel = new VirtualProfileModel())
                    {
                        returnObject = vpModel.SearchVPByBarcode(apiRObj);
                    }
                }
                catch (GARDANIXException ex)
                {
                    // GARDANIXException is reported without method context and other exceptions
                    // with the current method; most actions below use the same split.
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }

            // Reached on every path after the pre-call check, so the response reflects whichever
            // of returnObject or returnMessage was last set above.
            return CreateActionResult();
        }

        /// <summary>
        /// First step of a migration. Writes each uploaded event file into a temporary folder for
        /// this migrateUUID and parses the folder into event summaries keyed by the profile data
        /// name that migrateVP later looks up. The summaries are merged into any already cached for
        /// the same migrateUUID, the merged dictionary is cached with a 30-minute sliding
        /// expiration, and the temporary folder is deleted.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("createEventsDictionary")]
        public IHttpActionResult CreateEventsDictionary(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            string tmpDirWithUUID = string.Empty;

            try
            {
                string eventDir = "eventFolder";
                // migrateUUID ties this call to the later migrateVP call; it names both the
                // temporary folder and the cache key.
                string migrateUUID = (string)obj["migrateUUID"];
                tmpDirWithUUID = PathInFolder(AppDomain.CurrentDomain.BaseDirectory + "App_Data/tmp/",
                                                migrateUUID);
                string eventFolder = tmpDirWithUUID + "/" + eventDir + "/";

                if (!Directory.Exists(eventFolder))
                {
                    Directory.CreateDirectory(eventFolder);
                }

                // Each entry must carry eventFileName and eventData; a missing lsEventFile field
                // ends in the generic catch below.
                var lsEventFile = (JArray)obj["lsEventFile"];
                foreach (JObject jObjEventFile in lsEventFile)
                {
                    File.WriteAllText(PathInFolder(eventFolder, (string)jObjEventFile["eventFileName"]), (string)jObjEventFile["eventData"]);
                }

                // Get current event info dictionary
                var cache = httpContext.Cache;
                // Summaries cached by earlier calls for the same migration are reused, so several
                // batches of event files can be sent in sequence before migrateVP.
                var cachedEventInfos = cache["VPEvents_" + migrateUUID];
                var eventInfoDic = new Dictionary<string, Dictionary<string, VPEventSummaryInfo>>();
                if (cachedEventInfos != null)
                {
                    eventInfoDic = (Dictionary<string, Dictionary<string, VPEventSummaryInfo>>)cachedEventInfos;
                }

                // Create dictionary of all VP events
                var newEventInfoDic = m_xmlReader.GetVPEventSummaryInfosFromPath(eventFolder);
                // Merge rule: when a key is both cached and in the new batch, GroupBy keeps the
                // first occurrence, which is the cached one because it comes first in Concat. For
                // cache {A} and new batch {A, B}, the result holds the cached A and the new B.
                var mergedEventInfoDic = eventInfoDic.Concat(newEventInfoDic)
                                                     .GroupBy(d => d.Key)
                                                     .ToDictionary(d => d.Key, d => d.First().Value);
                
                // Cache event infos
                cache.Insert("VPEvents_" + migrateUUID, mergedEventInfoDic, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(30));

                returnObject = "Created all VP events";
            }
            catch (GARDANIXException ex)
            {
                returnMessage = CreateError(ex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            // Cleanup runs whether or not the work above succeeded, since the files are no longer
            // needed once parsed; a failure here replaces any earlier returnMessage.
            try
            {
                // tmpDirWithUUID stays empty when the failure happened before the folder path was
                // built, and then there is nothing to delete.
                if (!String.IsNullOrEmpty(tmpDirWithUUID))
                {
                    Directory.Delete(tmpDirWithUUID, true);
                }
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            return CreateActionResult();
        }

        /// <summary>
        /// Second step of a migration. Writes the uploaded profile text to a temporary folder,
        /// parses its header, optionally replaces its product name, and attaches the event
        /// summaries cached by createEventsDictionary under the same migrateUUID. It then hands
        /// everything to migrateManager.AddVPData. The insert result is mapped to a ResponseType in
        /// returnObject, and the temporary folder is deleted at the end whatever happened.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("migrateVP")]
        public IHttpActionResult MigrateVirtualProfile(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            Cache cache = httpContext.Cache;

            string tmpFolder = "";
            string tmpDirWithFileName = "";

            UserInformation userInfo = new UserInformation();
            // typeUpdate drives the import: 1 is passed to AddVPData as true, and 2 turns a
            // duplicate profile into IS_NO_UPDATE instead of IS_DUPLICATE_PROFILE; a missing or
            // non-numeric value stays 0.
            int typeUpdate = 0;

            string migrateUUID = "";

            string newProductFolder = "";
            string fileName = "";

            // Gates the import, so a failure while reading the body or writing the file skips
            // straight to cleanup.
            bool isPreparedOk = false;

            try
            {
                if (obj["typeUpdate"] != null)
                {
                    int.TryParse(obj["typeUpdate"].ToString(), out typeUpdate);
                }

                migrateUUID = (string)obj["migrateUUID"];

                if (obj["userInfo"] != null)
                {
                    // Without userInfo in the body, a default UserInformation is passed to
                    // AddVPData.
                    userInfo = obj["userInfo"].ToObject<UserInformation>();
                }

                tmpFolder = PathInFolder(AppDomain.CurrentDomain.BaseDirectory + "App_Data/tmp/",
                                                    migrateUUID) + "/";

                if (!Directory.Exists(tmpFolder))
                {
                    Directory.CreateDirectory(tmpFolder);
                }

                // A missing gardanixProductFolder field throws here through ToString on null and
                // ends preparation.
                newProductFolder += obj["gardanixProductFolder"].ToString();

                // The literal "???" means no product override; it becomes null so the header keeps
                // the product name read from the file.
                if (newProductFolder == "???")
                {
                    newProductFolder = null;
                }

                fileName = obj["vpFileName"].ToString();

                tmpDirWithFileName = PathInFolder(tmpFolder, fileName);

                // The profile is written to disk because the reader below parses from a path.
                File.WriteAllText(tmpDirWithFileName, (string)obj["vpData"]);

                isPreparedOk = true;

            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isPreparedOk)
            {
                // Stays null if parsing fails, which skips the database insert below.
                VPDataHeaderStruct vpHeader = null;
                Dictionary<string, VPEventSummaryInfo> eventInfos = null;

                try
                {
                    vpHeader = m_xmlReader.GetVPDataHeaderStructFromPath(tmpDirWithFileName, true);


                    // Both the header and its pxStructure carry a product name, and both are
                    // overwritten.
                    if (!string.IsNullOrEmpty(newProductFolder))
                    {
                        vpHeader.pxStructure.productName = newProductFolder;
                        vpHeader.productName = newProductFolder;
                    }

                    // Extract event dictionary
                    var cacheEvents = (Dictionary<string, Dictionary<string, VPEventSummaryInfo>>)cache["VPEvents_" + migrateUUID];
                    // Events are looked up by the parsed vpDataName; if nothing was cached or the
                    // cache entry expired, eventInfos stays null and the profile is imported
                    // without events.
                    if (cacheEvents != null && cacheEvents.ContainsKey(vpHeader.vpDataName))
                    {
                        eventInfos = cacheEvents[vpHeader.vpDataName];
                    }

                    // The computer ID is set to a fixed placeholder on both the header and
                    // pxStructure, and that value is also passed to AddVPData as the
                    // ComputerInfor.
                    vpHeader.pxStructure.computerID = "tmpComputerID";
                    vpHeader.computerID = "tmpComputerID";
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }

                InsertdbReturnValue insertResult = null;

                if (vpHeader != null)
                {
                    try
                    {
                        // Outcome mapping: IsOverride is checked first and gives
                        // IS_SUCCESS_UPDATE. Otherwise a duplicate gives IS_NO_UPDATE when
                        // typeUpdate is 2 and IS_DUPLICATE_PROFILE for any other value. Otherwise
                        // a newly created oven gives IS_CREATE_OVEN and refreshes the ovens, and
                        // any other insert gives IS_SUCCESS_INSERT.
                        insertResult = migrateManager.AddVPData(vpHeader, eventInfos, new ComputerInfor() { ComputerID = vpHeader.computerID }, "", 0, userInfo, typeUpdate == 1);

                        if (insertResult.IsOverride)
                        {
                            returnObject = ResponseType.IS_SUCCESS_UPDATE;
                        }
                        else if (insertResult.IsDuplicatedProfile)
                        {
                            if (typeUpdate == 2)
                            {
                                returnObject = ResponseType.IS_NO_UPDATE;
                            }
                            else
                            {
                                returnObject = ResponseType.IS_DUPLICATE_PROFILE;
                            }
                        }
                        else
                        {
                            if (insertResult.OvenCreatedResult == (int)OvenOperationResult.IS_CREATED_SUCCESSFULLY)
                            {
                                returnObject = ResponseType.IS_CREATE_OVEN;
                                VTARMViewerController.UpdateOvenFromDatabase();
                            }
                            else
                            {
                                returnObject = ResponseType.IS_SUCCESS_INSERT;
                            }
                        }
                    }
                    catch (GARDANIXException ex)
                    {
                        returnMessage = CreateError(ex);
                    }
                    catch (Exception ex)
                    {
                        returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                    }
                }

                if ((insertResult != null) && (insertResult.OvenCreatedResult == (int)OvenOperationResult.IS_CREATED_SUCCESSFULLY))
                {
                    VTARMViewerController.UpdateOvenFromDatabase();
                }
            }

            try
            {
                // Runs for every outcome, so the uploaded profile file does not outlive the
                // request; an error here replaces any earlier returnMessage.
                Directory.Delete(tmpFolder, true);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            GC.Collect();
            return CreateActionResult();
        }
        
        /// <summary>
        /// Version check for an auto-upload client; the body's Version is compared as a
        /// System.Version against a fixed minimum. Below the minimum, returnMessage is the bare
        /// code VER001. At or above it, or when Version is missing or cannot be parsed,
        /// returnMessage is a JSON object holding that code and AUTOUPLOADER_SUPPORT_VERSION. No
        /// profile data is read or stored here.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("autoUploadVP")]
        public IHttpActionResult AutoUploadVirtualProfile(JObject obj)
        {
            try
            {
                Version autoUploadVersion = new Version(obj["Version"].ToString());
                Version minAutoUploadVersion = new Version("0.0.0.19");

                if (autoUploadVersion < minAutoUploadVersion)
                {
                    returnMessage = "VER001";
                }
                else
                {
                    var supportInfo = new { responseCode = "VER001", supportedVersion = AUTOUPLOADER_SUPPORT_VERSION };
                    returnMessage = JsonConvert.SerializeObject(supportInfo);
                }
            }
            catch (Exception)
            {
                // A missing or malformed Version, such as "abc", lands here and gets the same JSON
                // reply as a client at or above the minimum.
                var supportInfo = new { responseCode = "VER001", supportedVersion = AUTOUPLOADER_SUPPORT_VERSION };
                returnMessage = JsonConvert.SerializeObject(supportInfo);
            }

            GC.Collect();
            return CreateActionResult();
        }

        /// <summary>
        /// exposed method for production run report
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("runSearchStepProductDB")]
        [AccessPermissionAttribute("RunSearchStepProduct")]
        public IHttpActionResult RunSearchStepProduct(JObject obj)
        {
            // Timing runs only when performance logging is enabled and covers the pre-call check,
            // the parsing and the search. When the pre-call check fails, the method returns before
            // any time is logged.
            Stopwatch _sw = null;
            bool createLog = PerformanceLog.IsWriteLog;
            if (createLog)
            {
                _sw = Stopwatch.StartNew();
            }
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();

            VTApiRequestObject apiRObj = new VTApiRequestObject();
            bool isAllow = false;
            try
            {
                apiRObj = JsonConvert.DeserializeObject<GARDANIX.Web.DataLayer.VTApiRequestObject>(obj.ToString());
                isAllow = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isAllow)
            {
                try
                {
                    using (VirtualProfileModel vpModel = new VirtualProfileModel())
                    {
                        // Uses the same request object as the lot-ID endpoint below, but groups
                        // the matching production runs by product instead of by lot ID.
                        returnObject = vpModel.SearchProductionRunGroupByProduct(apiRObj);
                    }
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }
            if (createLog)
            {
                _sw.Stop();
                LogManager.WritePerformanceLog("Total WebAPI: " + _sw.ElapsedMilliseconds);
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Same parse-then-search flow as the product search, calling
        /// SearchProductionRunGroupByLotID on the model; this one records no performance timing.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("runSearchStepLotID1DB")]
        [AccessPermissionAttribute("RunSearchStepLotID")]
        public IHttpActionResult RunSearchStepLotID(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            VTApiRequestObject apiRObj = new VTApiRequestObject();
            bool isAllow = false;
            try
            {
                apiRObj = JsonConvert.DeserializeObject<GARDANIX.Web.DataLayer.VTApiRequestObject>(obj.ToString());
                isAllow = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            if (isAllow)
            {
                try
                {
                    using (VirtualProfileModel vpModel = new VirtualProfileModel())
                    {
                        returnObject = vpModel.SearchProductionRunGroupByLotID(apiRObj);
                    }
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }

            return CreateActionResult();
        }

        /// <summary>
        /// Returns per-run min/max PWI rows for a product and customer, with an optional lot and
        /// time window, plus one flag telling whether every listed run is unloaded.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("getSummaryRunSearch")]
        [AccessPermissionAttribute("GetSummaryRunSearch")]
        public IHttpActionResult GetSummaryRunSearch(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            // productName and customerName are required, and a missing one throws and becomes the
            // error reply; lotID stays null when absent. The window defaults to 0 through
            // long.MaxValue, the widest range these longs allow, but a present and unparsable
            // lastVPStartTime is set to 0 by TryParse.
            string productName = "";
            string lotID = null;
            string customerName = "";
            long vpStartTimeTimestamp = 0;
            long vpLastUpdatedTimeTimestamp = long.MaxValue;
            bool isAllow = false;
            try
            {
                productName = obj["productName"].ToString();
                if (obj["lotID"] != null)
                {
                    lotID = obj["lotID"].ToString();
                }
                customerName = obj["customerName"].ToString();
                if (obj["vpStartTime"] != null)
                {
                    long.TryParse(obj["vpStartTime"].ToString(), out vpStartTimeTimestamp);
                }
                if (obj["lastVPStartTime"] != null)
                {
                    long.TryParse(obj["lastVPStartTime"].ToString(), out vpLastUpdatedTimeTimestamp);
                }

                isAllow = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            if (isAllow)
            {
                try
                {
                    using (VirtualProfileModel vpModel = new VirtualProfileModel())
                    {
                        List<RunMinMaxPWI> result = vpModel.GetSummaryRunSearch(productName, lotID, customerName, vpStartTimeTimestamp, vpLastUpdatedTimeTimestamp);
                        // The running-run list is fetched once and reused for every recheck in the
                        // loop.
                        var runningProductionRunIDList = vpModel.GetRunningProductionRunIDList();
                        // Starts true and is rechecked per run only while still true. For runs R1,
                        // R2 and R3 where the R2 check returns false, R1 and R2 are checked, R3 is
                        // skipped, and the flag ends false; an empty result leaves it true.
                        bool isVPUnloaded = true;
                        foreach (RunMinMaxPWI runMinMaxPWI in result)
                        {
                            if (isVPUnloaded)
                            {
                                isVPUnloaded = vpModel.RecheckVPUnload(false, runMinMaxPWI.productionRunID.ToString(), runningProductionRunIDList);
                            }
                        }
                        returnObject = new { dataSummaryRunSearch = new RunSearchSummary { RunMinMaxPWIList = result }, isVPUnloaded = isVPUnloaded };
                    }
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Trace-logs the call, deserializes the body into VTApiRequestObject and returns
        /// VirtualProfileModel.SearchProductionRun's result, following the same pattern as the
        /// barcode search.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("searchProductionRuns")]
        [AccessPermissionAttribute("SearchProductionRuns")]
        public IHttpActionResult SearchProductionRuns(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: searchProductionRuns", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            VTApiRequestObject apiRObj = new VTApiRequestObject();
            bool isAllow = false;
            try
            {
                apiRObj = JsonConvert.DeserializeObject<GARDANIX.Web.DataLayer.VTApiRequestObject>(obj.ToString());
                isAllow = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isAllow)
            {
                try
                {
                    using (VirtualProfileModel vpModel = new VirtualProfileModel())
                    {
                        returnObject = vpModel.SearchProductionRun(apiRObj);
                    }
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }

            return CreateActionResult();
        }

        /// <summary>
        /// Deletes a production run through KICVPDataManagers and replies with OK_TEXT; runID must
        /// be present and parse as a Guid, since Guid.Parse throws otherwise.
        /// </summary>
        [AccessPermission("DeleteRun")]
        [HttpPost]
        [Route("deleteRun")]
        public IHttpActionResult DeleteRun(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            string runID = obj["runID"].ToString();

            using (KICVPDataManagers vpDataManager = new KICVPDataManagers())
            {
                vpDataManager.DeleteProduction(Guid.Parse(runID));
                returnObject = OK_TEXT;
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Adjusts two values shared by the report and SPC actions, both ref parameters updated in
        /// place. It rechecks the unloaded flag against the currently running run IDs, and raises
        /// the last-updated timestamp to the last event's time when events are given. With null or
        /// empty eventInfos, as the SPC action passes, only the flag changes. Example: header time
        /// 1000 and a last event at 1500 give 1500, while a last event at 900 keeps 1000.
        /// </summary>
        private void CorrectUIDataForProductionRun(VirtualProfileModel vpModel, string productionRunID, List<EventInfo> eventInfos, ref long maxLastUpdatedTimeTimestamp, ref bool isVPUnloaded)
        {
            var runningProductionRunIDList = vpModel.GetRunningProductionRunIDList();

            isVPUnloaded = vpModel.RecheckVPUnload(isVPUnloaded, productionRunID, runningProductionRunIDList);


            if ((eventInfos != null) && (eventInfos.Any()))
            {
                // Assume sorted eventInfos by timestamp
                maxLastUpdatedTimeTimestamp = Math.Max(maxLastUpdatedTimeTimestamp, eventInfos[eventInfos.Count - 1].currentTime);
            }
        }

        /// <summary>
        /// exposed method returning board info, event list, self-updated last updated time and max pwi min pwi...
        /// <para>called from profileViewer when open page main</para>
        /// <para>called from profileViewer setting page when apply setting</para>
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("getProductionRunReport")]
        [AccessPermissionAttribute("GetProductionRunReport")]
        public IHttpActionResult GetProductionRunReport(JObject obj)
        {
            // productionRunID is required, and an optional unitTest flag is read when present.
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();

            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetProfile", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            string productionRunID = null;
            bool unitTest = false;
            bool isAllowed = false;
            try
            {
                productionRunID = obj["productionRunID"].ToString();
                if (obj["unitTest"] != null)
                {
                    unitTest = (bool)obj["unitTest"];
                }
                isAllowed = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isAllowed)
            {
                try
                {
                    using (VirtualProfileModel vpModel = new VirtualProfileModel())
                    {
                        vpModel.GARDANIX2000ReadOnlyIni = gardanix2000ReadOnlyIni;
                        List<EventInfo> eventInfos;
                        bool isVPUnloaded;
                        // The model returns the header and fills eventInfos and isVPUnloaded
                        // through out parameters; the mode argument is PRODUCTION_RUN_REPORT.
                        var vpDataHeaderStruct = vpModel.GetProductionRunReport(productionRunID, VirtualProfileModel.BoardListMode.PRODUCTION_RUN_REPORT, out eventInfos, out isVPUnloaded);

                        // A VP_STARTED event at vpStartTime is put first only when
                        // startBoardIndexForContinuedVP is 0, and a nonzero index skips it.
                        // Inserting at index 0 leaves the last element, which
                        // CorrectUIDataForProductionRun reads, unchanged unless the list was
                        // empty.
                        if (vpDataHeaderStruct.startBoardIndexForContinuedVP == 0)
                        {
                            eventInfos.Insert(0, new EventInfo
                            {
                                currentTime = vpDataHeaderStruct.vpStartTime,
                                eventType = (int)EventType.VP_STARTED,
                                eventText = "VP Loaded"
                            });
                        }

                        // Starts from the header's lastUpdatedTime and may be raised to the last
                        // event's time; only this corrected value goes out as lastUpdatedTime,
                        // while lastUpdatedTimeString still comes from the header.
                        var maxLastUpdatedTimeTimestamp = vpDataHeaderStruct.lastUpdatedTime;

                        CorrectUIDataForProductionRun(vpModel, productionRunID, eventInfos, ref maxLastUpdatedTimeTimestamp, ref isVPUnloaded);
                        // The reply flattens selected header fields, nests productName and
                        // profileStartTime under gardanix, and adds the corrected timestamp and
                        // the rechecked unloaded flag.
                        returnObject = new
                        {
                            boardInfoList = vpDataHeaderStruct.boardInfoList,
                            eventInfoList = eventInfos,
                            lastUpdatedTime = maxLastUpdatedTimeTimestamp,
                            lastUpdatedTimeString = vpDataHeaderStruct.lastUpdatedTimeString,
                            liveVPBoardCount = vpDataHeaderStruct.liveVPBoardCount,
                            lotID = vpDataHeaderStruct.lotID,
                            maxLiveVPPWI = vpDataHeaderStruct.maxLiveVPPWI,
                            minLiveVPPWI = vpDataHeaderStruct.minLiveVPPWI,
                            ovenName = vpDataHeaderStruct.ovenName,
                            processSpecName = vpDataHeaderStruct.processSpecName,
                            vpDataName = vpDataHeaderStruct.vpDataName,
                            startBoardIndexForContinuedVP = vpDataHeaderStruct.startBoardIndexForContinuedVP,
                            isVPUnloaded = isVPUnloaded,
                            gardanix = new
                            {
                                productName = vpDataHeaderStruct.productName,
                                profileStartTime = vpDataHeaderStruct.pxStructure.profileStartTime
                            },
                            returnVPDataHeaderStruct_vpStartTime = vpDataHeaderStruct.vpStartTime,
                            returnVPDataHeaderStruct_vpStartTimeString = vpDataHeaderStruct.vpStartTimeString
                        };
                    }
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }
            return CreateActionResult();
        }

        /// <summary>
        /// exposed method onboard and prepare data of interested data extracted from bloxk file to view
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("getProductionRunSPCChart")]
        [AccessPermissionAttribute("GetProductionRunSPCChart")]
        public async Task<IHttpActionResult> GetProductionRunSPCChart(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetProductionRunSPCChart", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            string productionRunID = null;
            bool isAllowed = false;
            try
            {
                productionRunID = obj["productionRunID"].ToString();
                isAllowed = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isAllowed)
            {
                try
                {
                    using (var vpModel = new VirtualProfileModel())
                    {
                        vpModel.GARDANIX2000ReadOnlyIni = gardanix2000ReadOnlyIni;
                        // The chart is built asynchronously for the current user's name; the model
                        // is disposed only after the await completes, since the using block spans
                        // it.
                        var spcChart = await vpModel.GetSPCChart(productionRunID, User.Identity.Name);
                        bool isVPUnloaded = spcChart.ProductionRunSPC.VPUnloaded;

                        // This path has no event list, so the timestamp starts as the later of the
                        // run's last update and its last event, for example 1200 and 1350 give
                        // 1350; CorrectUIDataForProductionRun then only rechecks the unloaded
                        // flag.
                        long maxLastUpdatedTimeTimestamp = Math.Max(spcChart.ProductionRunSPC.LastUpdatedTime, spcChart.ProductionRunSPC.LastEventTime);
                        CorrectUIDataForProductionRun(vpModel, productionRunID, null, ref maxLastUpdatedTimeTimestamp, ref isVPUnloaded);



                        // Builds the UI chart through an inherited helper, and
                        // SplitSPCChartDataForUI then pages it; the first part's Setting carries
                        // the token and the page count.
                        SPCChart dataSPCChartForUI = CreateSPCChartDataForUI(spcChart, maxLastUpdatedTimeTimestamp, isVPUnloaded);

                        // Split SPC chart data into several parts
                        List<SPCChart> listPartsSPCChart = SplitSPCChartDataForUI(dataSPCChartForUI, DEFAULT_MAX_NUMBER_OF_BOARDS_PER_PAGE);

                        // Cache split SPC chart parts then return the first part
                        // NOTE: Using HttpContext.Cache doesn't cause potential memory leak
                        //       after clearing cached parts
                        httpContext.Cache.Insert(listPartsSPCChart[0].Setting.Token, listPartsSPCChart,
                            null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(3));

                        // The client receives part 0 now and fetches later parts through
                        // getProductionRunSPCChartResult with the token; the cache entry expires
                        // after 3 minutes without access.
                        returnObject = listPartsSPCChart[0];
                    }
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }
            return CreateActionResult();
        }

        /// <summary>
        /// exposed method onboard and prepare data of interested data extracted from bloxk file to view
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("getProductionRunSPCChartResult")]
        public IHttpActionResult GetProductionRunSPCChartResult(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetProductionRunSPCChartResult", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            string spcToken = null;
            int index = 0;
            bool isAllowed = false;
            try
            {
                // spcToken comes from the first part's Setting.Token; index is cast from JSON, so
                // a missing or non-integer index throws here and becomes the error reply.
                spcToken = obj["spcToken"].ToString();
                index = (int) obj["index"];
                isAllowed = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isAllowed)
            {
                try
                {
                    // Get cached SPC chart parts
                    var listPartsSPCChart = (List<SPCChart>)httpContext.Cache[spcToken];

                    // Expired or unknown tokens and out-of-range indexes all reply FAIL_TEXT. With
                    // 3 cached parts the valid indexes are 0, 1 and 2, and index 0 returns the
                    // part already sent by getProductionRunSPCChart.
                    if ((listPartsSPCChart != null) && (index >= 0) && (index < listPartsSPCChart.Count))
                    {
                        returnObject = listPartsSPCChart[index];
                    }
                    else
                    {
                        returnMessage = FAIL_TEXT;
                    }

                    // Do not clear cached SPC chart parts to keep highlighted parts when user change tab
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }
            return CreateActionResult();
        }

        /// <summary>
        /// exposed for clearing cached SPC chart data
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("clearProductionRunSPCChartResult")]
        public IHttpActionResult ClearProductionRunSPCChartResult(JObject obj)
        {
            // Delegates to the inherited ClearProfileData with the same body.
            return ClearProfileData(obj);
        }

        /// <summary>
        /// Pages a chart by boards: each part holds, for every spec and every TC row, the same
        /// slice of boards. The board total is read from the first spec's first row, and every row
        /// with a list is sliced by that total. Only the first part keeps the chart Setting and the
        /// spec-level XBar, Range, Sigma and SpecName. Later parts carry only spec type, spec index
        /// and board slices, and after the loop the first part's Setting gets the page count and a
        /// new GUID token.
        /// </summary>
        private List<SPCChart> SplitSPCChartDataForUI(SPCChart spcChart, int numberOfBoardsPerPage)
        {
            List<SPCChart> listPartsSPCChart = new List<SPCChart>();
            // An empty SPCData or TCList throws here.
            int totalNumberOfBoards = spcChart.SPCData[0].TCList[0].BoardList.Count;
            bool isFirstPart = true;

            int index = 0;
            // The do-while produces at least one part, so a chart with zero boards still yields
            // one part whose slices are empty through GetRange(0, 0).
            do
            {
                SPCChart spcChartPart = new SPCChart();

                if (isFirstPart)
                {
                    spcChartPart.Setting = spcChart.Setting;
                }
                spcChartPart.SPCData = new List<SpecForSPCUI>();

                foreach (var spc in spcChart.SPCData)
                {
                    SpecForSPCUI spcPart = new SpecForSPCUI();
                    if (isFirstPart)
                    {
                        spcPart.XBar = spc.XBar;
                        spcPart.Range = spc.Range;
                        spcPart.Sigma = spc.Sigma;
                        spcPart.SpecName = spc.SpecName;
                    }
                    spcPart.SpecType = spc.SpecType;
                    spcPart.SpecTypeIndex = spc.SpecTypeIndex;
                    spcPart.TCList = new List<RowForSPCChart>();

                    foreach (var tc in spc.TCList)
                    {
                        RowForSPCChart tcPart = new RowForSPCChart(tc.ID, tc.Name);
                        // The slice length is clamped at the end: 1200 boards at 500 per page give
                        // 500 at index 0, 500 at 500 and 200 at 1000.
                        int boardCount = Math.Min(numberOfBoardsPerPage, totalNumberOfBoards - index);
                        // Rows with no board list stay null in every part rather than being
                        // sliced.
                        if (tc.BoardList != null)
                        {
                            tcPart.BoardList = tc.BoardList.GetRange(index, boardCount);  // Extract board part
                        }
                        else
                        {
                            tcPart.BoardList = null;
                        }
                        spcPart.TCList.Add(tcPart);
                    }

                    spcChartPart.SPCData.Add(spcPart);
                }

                index += numberOfBoardsPerPage;
                isFirstPart = false;

                listPartsSPCChart.Add(spcChartPart);
            }
            while (index < totalNumberOfBoards);

            // NumberOfPage is set after the loop because the part count is known only then.
            listPartsSPCChart[0].Setting.NumberOfPage = listPartsSPCChart.Count;
            listPartsSPCChart[0].Setting.Token = Guid.NewGuid().ToString();

            return listPartsSPCChart;
        }

        /// <summary>
        /// Loads one virtual profile by ID at the requested board index and shapes it for the
        /// client after loading the calling user's settings. vpId and boardIndex must be present in
        /// the body, but a non-numeric boardIndex falls back to 0 through TryParse.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("getVirtualProfileByVPId")]
        [AccessPermissionAttribute("GetVirtualProfile_3")]

        public IHttpActionResult GetVirtualProfileByVPId(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetProfile", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            string vpId = null;
            int boardIndex = 0;
            bool unitTest = false;
            bool isAllowed = false;

            try
            {
                vpId = obj["vpId"].ToString();
                int.TryParse(obj["boardIndex"].ToString(), out boardIndex);
                if (obj["unitTest"] != null)
                {
                    unitTest = (bool)obj["unitTest"];
                }
                isAllowed = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isAllowed)
            {
                try
                {
                    using (var vpModel = new VirtualProfileModel())
                    {
                        var vpData = vpModel.GetVPData(vpId, boardIndex);
                        // InitUserSetting runs between loading and shaping the data; the QA
                        // endpoint below does not call it.
                        vpModel.InitUserSetting(User.Identity.Name);
                        returnObject = vpModel.CreateReturnVPData(vpData);
                    }
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Anonymous variant of the profile lookup: it resolves the profile ID from vpName and
        /// productName through GetVPIDForQA, then loads and shapes it like getVirtualProfileByVPId
        /// without loading any user settings. productName, vpName and boardIndex must all be
        /// present.
        /// </summary>
        [HttpPost]
        [Route("getVirtualProfileForQA")]
        [AllowAnonymous]

        public IHttpActionResult GetVirtualProfileForQA(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetProfile", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            string productName = null;
            string vpName = null;
            int boardIndex = 0;
            bool unitTest = false;
            bool isAllowed = false;

            try
            {
                productName = obj["productName"].ToString();
                vpName = obj["vpName"].ToString();

                int.TryParse(obj["boardIndex"].ToString(), out boardIndex);
                if (obj["unitTest"] != null)
                {
                    unitTest = (bool)obj["unitTest"];
                }
                isAllowed = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            if (isAllowed)
            {
                try
                {
                    using (var vpModel = new VirtualProfileModel())
                    {
                        var profileID = vpModel.GetVPIDForQA(vpName, productName);
                        var vpData = vpModel.GetVPData(profileID, boardIndex);
                        returnObject = vpModel.CreateReturnVPData(vpData);
                    }
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
                }
            }
            return CreateActionResult();
        }
    }

}
