/*
 * Web API endpoints used by an autouploader client to check for existing data, upload profile and
 * virtual profile data, report board and computer changes, and manage mapped license locations.
 * Uploads are asynchronous. AutoUpload queues the raw JSON under the client's computer ID in a
 * static WebAPIRequestQueue and returns an estimated wait. The queue calls ProcessUploadData,
 * which checks version, license, profile-only mode and dongle, migrates the data, updates live
 * oven state and notifies the hubs. The client then polls GetUploadDataResult with the same
 * computer ID. InitRequestQueue must run before AutoUpload or GetUploadDataResult, since the queue
 * field is otherwise null. Most endpoints report through the inherited returnMessage, returnObject
 * and responseObject fields, which CreateActionResult turns into the response.
 */
using GARDANIXDataStructure;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.Database;
using GARDANIX.Web.Utility;
using GARDANIX.Web.Utility.PollConfig;
using GARDANIXDataBusiness;
using GARDANIXFileIO;
using GARDANIXFileIO.Log;
using GARDANIXUtility;
using Newtonsoft.Json;
using GARDANIXErrorManager;
using Microsoft.AspNet.Identity.Owin;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Web.Http;
using GARDANIX.Web.Hubs;

namespace GARDANIX.Web.Controllers.Taltatia
{
    [RoutePrefix("api/autoUpload")]
    public class AutouploaderController : BaseApiController
    {
        protected const string ADD_NEW_TEXT = "Add";
        protected const string UPDATE_TEXT = "Update";

        /// <summary>
        /// Every instance sets the inherited isNeedKICHUBDatabase flag to false, including the
        /// instances ProcessUploadData creates.
        /// </summary>
        public AutouploaderController()
            : base()
        {
            isNeedKICHUBDatabase = false;
        }

        /// <summary>
        /// Static, so one UpdateBoardInfo call runs at a time across all requests to this
        /// controller.
        /// </summary>
        private static object _liveOvenLock = new Object();
        /// <summary>
        /// Each controller instance gets its own OvenFactoryModel, built over the static live oven
        /// manager of VTARMViewerController.
        /// </summary>
        private OvenFactoryModel ovenFactoryModel = new OvenFactoryModel(VTARMViewerController.liveOvenManager);


        [AllowAnonymousAttribute]
        [HttpPostAttribute]
        [RouteAttribute("CheckDataExist")]
        public IHttpActionResult CheckDataExist(JObject obj)
        {
            // Synchronous existence check; unlike uploads it does not go through the request
            // queue.
            try
            {
                if (PrepareBeforeCallWebApi(true) == false)
                {
                    return CreateActionResult();
                }

                if (obj == null)
                {
                    throw new Exception("CheckDataExist: data is null");
                }

                AutoUploadData uploadData = JsonConvert.DeserializeObject<AutoUploadData>(obj.ToString());

                if (uploadData == null)
                {
                    throw new Exception("CheckDataExist: AutoUploadData is null");
                }

                #region Check Autouploader version
                if (uploadData.Version != AUTOUPLOADER_SUPPORT_VERSION)
                {
                    Version v = new Version(uploadData.Version);
                    Version v1 = new Version("0.0.0.19");
                    if (v < v1)
                    {
                        returnMessage = "VER001";
                    }
                    else
                    {
                        object err = new { msgBody = "VER001", status = "VER001", errormsg = uploadData.Version + "," + AUTOUPLOADER_SUPPORT_VERSION };
                        returnMessage = JsonConvert.SerializeObject(err);
                    }

                    return CreateActionResult();
                }
                #endregion

                using (var migrateDataManager = new MigrateDataManager())
                {
                    InsertdbReturnValue returnValue;
                    // IsVPdata selects the virtual profile check; otherwise the profile check
                    // runs. Either result is sent back as the response object.
                    if (uploadData.IsVPdata == true)
                    {
                        returnValue = migrateDataManager.CheckExistVPData(uploadData);
                    }
                    else
                    {
                        returnValue = migrateDataManager.CheckExistProfileData(uploadData);
                    }

                    returnObject = returnValue;
                }
            }
            catch (GARDANIXException ex)
            {
                returnMessage = CreateError(ex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            // A full garbage collection is forced after every call, on success and on failure
            // alike.
            GC.Collect();
            return CreateActionResult();
        }
        [AllowAnonymousAttribute]
        [HttpPostAttribute]
        [RouteAttribute("GetUploadDataResult")]
        public IHttpActionResult GetUploadDataResult(JObject obj)
        {
            try
            {
                // A missing "computerID" key makes this throw, which the catch below turns into an
                // error response.
                string computerId = obj["computerID"].ToString();
                // A null result is reported as SERVER_IS_STOPPED, the same message whether the
                // queue holds nothing for this computer ID or has stopped.
                WebAPIRequestQueue.WebAPIRequestResult requestResult = MyWebAPIRequestQueue.GetRequestResult(computerId) as WebAPIRequestQueue.WebAPIRequestResult;
                if (requestResult != null)
                {
                    // While processing is still running, only IN_PROGRESS is returned and the
                    // client is expected to poll again. Once finished, the stored response, return
                    // object and message are passed through unchanged.
                    if (requestResult.MyRequestStatus == WebAPIRequestQueue.RequestStatus.InProgress)
                    {
                        returnObject = ResponseType.IN_PROGRESS;
                    }
                    else
                    {
                        responseObject = requestResult.ResponseObject;
                        returnObject = requestResult.ReturnObject;
                        returnMessage = requestResult.ReturnMessage;
                    }
                }
                else
                {
                    returnMessage = CreateError(ServerError.SERVER_IS_STOPPED);
                }
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Milliseconds assumed per queued upload, used only for the waiting time AutoUpload
        /// reports.
        /// </summary>
        private const int TimeToProcessAData = 1000; //1s
        private static WebAPIRequestQueue MyWebAPIRequestQueue;

        /// <summary>
        /// Replaces any earlier queue, and the new queue starts empty. ProcessUploadData becomes
        /// the handler invoked for each queued item.
        /// </summary>
        public static void InitRequestQueue()
        {
            MyWebAPIRequestQueue = new WebAPIRequestQueue();
            MyWebAPIRequestQueue.SleepTime = 500;
            MyWebAPIRequestQueue.StartQueue();
            MyWebAPIRequestQueue.MyProcessWebAPIRequest += ProcessUploadData;
        }


        /// <summary>
        /// Runs from the queue outside any HTTP request, so it creates its own controller to reuse
        /// PrepareBeforeCallWebApi, CreateError and the mode and dongle checks. The outcome always
        /// ends up in responseData as a WebAPIRequestResult, including on exceptions.
        /// </summary>
        public static void ProcessUploadData(object sender, object requestData, ref object responseData)
        {
            string computerIDTemp = string.Empty;

            AutouploaderController controler = new AutouploaderController();
            WebAPIRequestQueue.WebAPIRequestResult requestResult = new WebAPIRequestQueue.WebAPIRequestResult();

            JObject data = requestData as JObject;
            try
            {
                if (controler.PrepareBeforeCallWebApi(true) == false)
                {
                    requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Fail;
                    requestResult.ReturnMessage = controler.returnMessage;
                }
                else
                {
                    if (data == null)
                    {
                        throw new Exception("ProcessUploadData: data is null");
                    }

                    AutoUploadData uploadData = JsonConvert.DeserializeObject<AutoUploadData>(data.ToString());

                    if (uploadData == null)
                    {
                        throw new Exception("ProcessUploadData: AutoUploadData is null");
                    }
                    computerIDTemp = uploadData.ComputerInfor.ComputerID;

                    #region Check Autouploader version
                    // Same version rule as CheckDataExist, but the message goes into the queued
                    // result, which is marked Fail.
                    if (uploadData.Version != AUTOUPLOADER_SUPPORT_VERSION)
                    {
                        Version v = new Version(uploadData.Version);
                        Version v1 = new Version("0.0.0.19");
                        if (v < v1)
                        {
                            requestResult.ReturnMessage = "VER001";
                        }
                        else
                        {
                            object err = new { msgBody = "VER001", status = "VER001", errormsg = uploadData.Version + "," + AUTOUPLOADER_SUPPORT_VERSION };
                            requestResult.ReturnMessage = JsonConvert.SerializeObject(err);
                        }

                        requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Fail;
                    }
                    #endregion
                    else
                    {
                        TestVPDataFromJS pcInfo = null;
                        // A "jsTestLiveData" section supplies the computer, oven and product names
                        // passed to MigrateVPdata as pcInfo. Its presence also skips the license
                        // check below.
                        if (data["jsTestLiveData"] != null)
                        {
                            computerIDTemp = data["jsTestLiveData"]["computerID"].ToString();
                            var ovenName = data["jsTestLiveData"]["ovenName"].ToString();
                            var productName = data["jsTestLiveData"]["productName"].ToString();
                            pcInfo = new TestVPDataFromJS()
                            {
                                PcID = computerIDTemp,
                                OvenName = ovenName,
                                ProductName = productName
                            };
                        }

                        #region Check License
                        VantageLicenses vantageLicenses = new VantageLicenses();

                        string messageKey = "";
                        // The license is checked only for real uploads. On failure the message key
                        // serves as both msgBody and status, and the computer name goes in
                        // errormsg.
                        if (data["jsTestLiveData"] == null && vantageLicenses.CheckLicenseConnect(uploadData.ComputerInfor, ref messageKey) == false) //Check License
                        {
                            object err = new { msgBody = messageKey, status = messageKey, errormsg = uploadData.ComputerInfor.ComputerName };
                            requestResult.ReturnMessage = JsonConvert.SerializeObject(err);
                            requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Fail;
                        }
                        #endregion
                        else if (uploadData.IsVPdata == true && controler.CheckProfileOnlyMode("UploadVPData") == true)
                        {
                            requestResult.ReturnMessage = controler.returnMessage;
                            requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Fail;
                        }
                        else
                        {
                            // When the dongle check fails, nothing is assigned here, so
                            // requestResult keeps whatever status and return object its
                            // constructor gives it.
                            if (controler.CheckDongleIsValidOven(uploadData.ComputerInfor.ComputerID) == true)
                            {
                                using (var migrateDataManager = new MigrateDataManager())
                                {
                                    InsertdbReturnValue returnValue;
                                    if (uploadData.IsVPdata == true)
                                    {
                                        returnValue = migrateDataManager.MigrateVPdata(uploadData, pcInfo);
                                    }
                                    else
                                    {
                                        returnValue = migrateDataManager.MigrateProfileData(uploadData);
                                    }

                                    // Precedence of outcomes: an override reports an update;
                                    // otherwise a changed oven entity reloads ovens from the
                                    // database and reports a created oven; anything else reports
                                    // an insert.
                                    if (returnValue.IsOverride == true)
                                    {
                                        requestResult.ReturnObject = ResponseType.IS_SUCCESS_UPDATE;
                                        requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Success;
                                    }
                                    else if (returnValue.OvenCreatedResult == (int)OvenCreateResultValues.RETURN_OVEN_ENTITY_CHANGED)
                                    {
                                        VTARMViewerController.UpdateOvenFromDatabase();

                                        requestResult.ReturnObject = ResponseType.IS_CREATE_OVEN;
                                        requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Success;
                                    }
                                    else
                                    {
                                        requestResult.ReturnObject = ResponseType.IS_SUCCESS_INSERT;
                                        requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Success;
                                    }

                                    // The dashboard hears only about profile uploads that were not
                                    // duplicates left unchanged. The ReturnObject set just above
                                    // is passed as the response type.
                                    if (uploadData.IsVPdata == false && returnValue.IsDuplicatedNotUpdate == false)
                                    {
                                        DashboardHub.SendRecentProfile(returnValue.ProfileHeaderId, returnValue.StartTime, (ResponseType)requestResult.ReturnObject);
                                    }

                                    // Live oven data is pushed only while the virtual profile is
                                    // running and an oven display ID came back. The board record
                                    // count is stored first, and then OvensHub is notified.
                                    if (uploadData.IsVPRunning == true && !string.IsNullOrEmpty(returnValue.OvenIDForDisplay))
                                    {
                                        OvensLiveDataController.AddLiveData(returnValue.ProductionRunID, returnValue.OvenIDForDisplay, returnValue.BoardTotalRecordCount);
                                        OvensHub.SendDetailLiveOvenData(returnValue.ProductionRunID, returnValue.OvenIDForDisplay);
                                    }
                                }

                            }

                        }
                    }
                }
            }
            catch (GARDANIXException ex)
            {
                requestResult.ReturnMessage = controler.CreateError(ex);
                requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Fail;
            }
            catch (Exception ex)
            {
                requestResult.ReturnMessage = controler.CreateError(ex, MethodInfo.GetCurrentMethod());
                requestResult.MyRequestStatus = WebAPIRequestQueue.RequestStatus.Fail;
            }
            GC.Collect();
            // Whatever responseObject the helper controller holds is copied, and responseData is
            // assigned on every path, so the queue always receives a result.
            requestResult.ResponseObject = controler.responseObject;
            responseData = requestResult;
        }

        [AllowAnonymousAttribute]
        [HttpPostAttribute]
        [RouteAttribute("UploadData")]
        public IHttpActionResult AutoUpload(JObject obj)
        {
            try
            {
                // The body is parsed only to get the computer ID, and the raw JObject is what gets
                // queued. A null body, missing computer info or an uninitialised queue throws and
                // is reported through CreateError.
                var data = JsonConvert.DeserializeObject<AutoUploadData>(obj.ToString());
                var computerId = data.ComputerInfor.ComputerID;
                int queueNum = MyWebAPIRequestQueue.AddRequestData(computerId, obj);

                // Estimated wait in milliseconds, counting this request: a queue number of 2 gives
                // (2 + 1) * 1000 = 3000.
                returnObject = new { responseType = ResponseType.IN_PROGRESS, waitingTime = (queueNum + 1) * TimeToProcessAData };
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            return CreateActionResult();
        }

        [AllowAnonymousAttribute]
        [HttpPostAttribute]
        [RouteAttribute("UploadDataOld")]
        public IHttpActionResult AutoUploadOld(JObject obj)
        {
            // Sets no fields, so the response is whatever CreateActionResult builds from the
            // defaults.
            return CreateActionResult();
        }

        [AllowAnonymousAttribute]
        [HttpPostAttribute]
        [RouteAttribute("updateBoardInfo")]
        public IHttpActionResult UpdateBoardInfo(JObject obj)
        {
            // The profile-only check and the preparation step also run under the lock. Returning
            // from inside the lock releases it.
            lock (_liveOvenLock)
            {
                if (CheckProfileOnlyMode(MethodInfo.GetCurrentMethod().Name) == true)
                {
                    return CreateActionResult();
                }

                if (PrepareBeforeCallWebApi(true) == false)
                {
                    return CreateActionResult();
                }

                try
                {
                    KICARMViewerDll.LiveOvenManager.GARDANIXLiveOven pcOven;
                    bool isPCSyncUp;
                    // pcOven and isPCSyncUp are only used when the update reports true. When
                    // isPCSyncUp is true, the dashboard is sent null and 0 in place of a specific
                    // PC, lane and oven.
                    bool resultUpdate = ovenFactoryModel.UpdateBoardInfo(obj, out pcOven, out isPCSyncUp);

                    if (resultUpdate == true)
                    {
                        if (isPCSyncUp == true)
                        {
                            DashboardHub.SendLiveOvenData(null, 0, null);
                        }
                        else
                        {
                            DashboardHub.SendLiveOvenData(pcOven.pcID, pcOven.LaneID, pcOven.ovenID);
                        }

                        OvensLiveDataController.OvenChangeStatus(pcOven);
                        OvensHub.SendLiveOvenData(pcOven.ovenID);
                    }

                    // OK_TEXT is returned whether or not UpdateBoardInfo reported a change.
                    returnObject = OK_TEXT;
                }
                catch (GARDANIXException ex)
                {
                    returnMessage = CreateError(ex);

                    return CreateActionResult();
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());

                    return CreateActionResult();
                }
            }

            return CreateActionResult();
        }

        [AllowAnonymousAttribute]
        [HttpPostAttribute]
        [RouteAttribute("UpdateComputerName")]
        public IHttpActionResult UpdateComputerName(JObject obj)
        {

            if (PrepareBeforeCallWebApi(true) == false)
            {
                return CreateActionResult();
            }

            // When tracing is on, each call appends a line to the trace log under the application
            // base directory.
            if (IS_GET_LOG == true)
            {
                LogFile.WriteLog("HTTP Post: UpdateComputerName", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            try
            {
                ComputerInfor computerInfor = JsonConvert.DeserializeObject<ComputerInfor>(obj.ToString());
                string errorMessageKey = "";
                VantageLicenses vantageLicenses = new VantageLicenses();
                // Read before CheckLicenseConnectBeforeRun runs, so actionType says "Update" for a
                // location already registered beforehand and "Add" otherwise.
                bool isRegisteredLocation = vantageLicenses.IsRegisteredLocation(computerInfor);
                if (vantageLicenses.CheckLicenseConnectBeforeRun(computerInfor, ref errorMessageKey))
                {
                    returnObject = new { actionType = isRegisteredLocation ? UPDATE_TEXT : ADD_NEW_TEXT, msgBody = "", status = HttpStatusCode.OK };
                }
                else
                {
                    object err = new { msgBody = errorMessageKey, status = errorMessageKey, errormsg = computerInfor.ComputerName };
                    returnMessage = JsonConvert.SerializeObject(err);
                }
            }
            catch (GARDANIXException ex)
            {
                returnMessage = CreateError(ex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            return CreateActionResult();
        }

        [HttpPostAttribute]
        [RouteAttribute("GetLocationlist")]
        public IHttpActionResult GetLocationList(JObject obj)
        {
            // Unlike the upload endpoints this one has no AllowAnonymous attribute, and an invalid
            // model state returns 400 before preparation runs.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (PrepareBeforeCallWebApi(true) == false)
            {
                return CreateActionResult();
            }

            try
            {
                using (var vantageLicenses = new VantageLicenses())
                {
                    var dataObject = new
                    {
                        data = GetLocationList(vantageLicenses)
                    };
                    returnObject = dataObject;
                }

            }
            catch (Exception)
            {
                throw;
            }

            return CreateActionResult();
        }

        /// <summary>
        /// Keeps only locations whose IsMapPing is true.
        /// </summary>
        private List<ComputerInfor> GetLocationList(VantageLicenses vantageLicenses)
        {
            return vantageLicenses.GetList()
               .Where(l => l.IsMapPing == true)
               .OrderByDescending(o => o.IsMapPing)
               .ToList();
        }

        #region Delete locationist by ID
        [HttpPostAttribute]
        [RouteAttribute("DeleteLocation")]
        public IHttpActionResult DeleteUserList(JObject obj)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            List<string> computerIDs = new List<string>();
            try
            {
                // Expects "computerID" to be an array of objects, each with a "ComputerID" string.
                // Any other shape throws, and the exception message is returned with status 400.
                computerIDs.AddRange(obj["computerID"].Select(user => (string)user["ComputerID"]));
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            try
            {
                List<ComputerInfor> resultMessage = new List<ComputerInfor>();

                // Exceptions from unmapping or reloading are discarded. The response then carries
                // an empty list, just as when UnMappingLicense returns false.
                try
                {
                    using (var vantageLicenses = new VantageLicenses())
                    {
                        if (vantageLicenses.UnMappingLicense(computerIDs))
                        {
                            resultMessage = GetLocationList(vantageLicenses);
                        }
                    }
                }
                catch
                {

                }

                object jdata = new
                {
                    data = resultMessage
                };

                returnObject = jdata;
            }
            catch (Exception)
            {
                throw;
            }

            return CreateActionResult();
        }
        #endregion
    }
}
