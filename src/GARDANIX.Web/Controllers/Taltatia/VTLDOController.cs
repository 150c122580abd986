/*
 * Handles live data output settings and the data stream itself. The setting endpoints read and
 * write per-oven and global settings through LDOModel on the login database, and each successful
 * write replies with values read back from storage. SetLDOData takes header and data packets
 * posted anonymously and matches each one to the current setting for its PC, lane and oven in a
 * static list. LDOModel then processes the packet under a shared lock, and the list is written as
 * JSON to App_Data/PrivateLog after header packets or a reported file change.
 * LoadCurrentLDOSetting rebuilds that list from the file and creates the folder that later saves
 * write into.
 */
using GARDANIXUtility;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using GARDANIX.Web.Utility;
using GARDANIXDataStructure;
using GARDANIXFileIO;
using GARDANIXErrorManager;
using GARDANIXFileIO.Log;
using LiveOutputDll;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using GARDANIX.Web.SignalR.Context;
using GARDANIX.Web.SignalR.Hubs;

namespace GARDANIX.Web.Controllers.Taltatia
{
    /// <summary>
    /// LDO - Live Data Output
    /// </summary>
    [Authorize]
    [RoutePrefix("api/vtLDO")]
    public class VTLDOController : BaseApiController
    {
        private const string TMP_LDO_FOLDER = "\\\\App_Data\\TmpLDO";
        /// <summary>
        /// File name of the JSON copy of CurrentLDOSettingList under App_Data/PrivateLog.
        /// </summary>
        private const string CURRENT_LDO_SETTING_LIST_LOG_FILE = "currentLDOFileNameList.log";
        /// <summary>
        /// Shared by every request. In this class it is read and changed inside lock(_sysLock) in
        /// SetLDOData; LoadCurrentLDOSetting is the exception and replaces it without taking the
        /// lock.
        /// </summary>
        private static List<LDOSetting> CurrentLDOSettingList = new List<LDOSetting>();
        /// <summary>
        /// Guards CurrentLDOSettingList and its file; the same object is handed to LDOModel as
        /// LDOLock.
        /// </summary>
        private static object _sysLock = new object();

        public VTLDOController()
        {
            // Clears the base-class isNeedKICHUBDatabase flag for every request on this
            // controller; these endpoints open LDOModel on the login database connection instead.
            isNeedKICHUBDatabase = false;
        }

        /// <summary>
        /// Get all lane past 24 hours.
        /// note: There is a function subLDOGetOven in sub controller, the function is similar as this function, but not in <see cref="VTLDOController"/>, The business logic is in <see cref="LDOModel"/> class
        /// It was no overload in the filter api calls in webApi routes. 
        /// I make separate function to avoid any side effect.
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("getOvenList")]
        [AccessPermission("GetOvenList")]
        public IHttpActionResult GetOvenList()
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetOvenList", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try
            {
                using(LDOModel ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
                {
                    // The list is wrapped in an object, so the client reads it from the ovens
                    // property.
                    returnObject = new { ovens = ldoModel.GetAllOfOven() };
                }
            }
            catch (Exception e)
            {
                returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
            }

            return CreateActionResult();
        }

        [HttpPost]
        [Route("getLDOSetting")]
        [AccessPermission("GetLDOSetting")]
        public IHttpActionResult GetLDOSetting(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: getLDOSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            // noError keeps the model calls from running when the body cannot be deserialized; in
            // that case returnMessage already holds the parse error.
            bool noError = false;
            VTApiRequestObject clientRequest = new VTApiRequestObject();

            // deserialize JSON object, if have exception
            try
            {
                clientRequest = JsonConvert.DeserializeObject<VTApiRequestObject>(obj.ToString());
                noError = true;
            }
            catch (Exception e)
            {
                returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
            }

            if (noError)
            {
                try
                {
                    using(LDOModel ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
                    {
                       // If the request has no ldo section this throws a NullReferenceException,
                       // which the catch below reports.
                       LDOSettingForOven ldoSettingForOven = ldoModel.GetLDOSetting(clientRequest.ldo.pcID, clientRequest.ldo.laneID,  clientRequest.ldo.ovenName);
                       LDOSettingForSystem ldoSettingForSystem = ldoModel.GetGlobalLDOSetting();
                        // hasGlobalDefault depends on the oven record's own globalSettingData
                        // being non-empty, while globalSettingData in the reply is the system-wide
                        // setting itself.
                        returnObject = new
                        {
                            remotePCName = ldoSettingForOven.pcID,
                            remoteLaneNumber = ldoSettingForOven.laneID,
                            ovenName = ldoSettingForOven.ovenName,
                            settingData = ldoSettingForOven.settingData,
                            hasGlobalDefault = !String.IsNullOrEmpty(ldoSettingForOven.globalSettingData),
                            globalSettingData = ldoSettingForSystem.settingData
                        };
                    }
                    
                }
                catch (Exception e)
                {
                    returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
                }
            }

            return CreateActionResult();
        }

        /// <summary>
        /// if use global, just set  useGlobalDefault as true and vermicelli setting is null.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("setLDOSetting")]
        [AccessPermission("SetLDOSetting")]
        public async Task<IHttpActionResult> SetLDOSetting(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: SetLDOSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            bool noError = false;
            VTApiRequestObject clientRequest = new VTApiRequestObject();

            // deserialize JSON object, if have exception
            try
            {
                clientRequest = JsonConvert.DeserializeObject<VTApiRequestObject>(obj.ToString());
                noError = true;
            }
            catch (Exception e)
            {
                returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
            }

            if (noError)
            {
                try
                {
                    // When the oven does not use the global default, settingData is parsed as JSON
                    // here, so malformed data throws into the catch before anything is saved; with
                    // the global default it is not parsed at all.
                    string networkID = clientRequest.ldo.useGlobalDefault ? null : (string)JObject.Parse(clientRequest.ldo.settingData)["outputNetwork"];
                   
                    using(LDOModel ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
                    {

                        // Only a true result from the save leads to reading the stored settings
                        // back; false reports LDOError.SAVE_FAIL.
                        if (await ldoModel.SetLDOSetting(clientRequest.ldo.pcID, clientRequest.ldo.laneID,
                            clientRequest.ldo.ovenName, clientRequest.ldo.settingData,
                            clientRequest.ldo.useGlobalDefault))
                        {
                            // The reply is read back after saving and has the same shape as the
                            // GetLDOSetting reply.
                            LDOSettingForOven ldoSettingForOven =
                                ldoModel.GetLDOSetting(clientRequest.ldo.pcID, clientRequest.ldo.laneID,
                                    clientRequest.ldo.ovenName);
                            LDOSettingForSystem ldoSettingForSystem = ldoModel.GetGlobalLDOSetting();

                            returnObject = new
                            {
                                remotePCName = ldoSettingForOven.pcID,
                                remoteLaneNumber = ldoSettingForOven.laneID,
                                ovenName = ldoSettingForOven.ovenName,
                                settingData = ldoSettingForOven.settingData,
                                hasGlobalDefault = !String.IsNullOrEmpty(ldoSettingForOven.globalSettingData),
                                globalSettingData = ldoSettingForSystem.settingData
                            };
                        }
                        else
                        {
                            returnMessage = CreateError(GARDANIXErrorManager.LDOError.SAVE_FAIL);
                        }

                    }

                }
                catch (Exception e)
                {
                    string remotePCName = null;
                    // -1 stands for the lane when the request had no ldo section.
                    int? remoteLaneNumber = -1;
                    if (clientRequest.ldo != null)
                    {
                        remotePCName = clientRequest.ldo.pcID;
                        remoteLaneNumber = clientRequest.ldo.laneID;
                    }
                    // Example: with no ldo section the prefix is "PC: Lane:-1 ", because a null
                    // argument formats as empty text. The prefix is set before the CreateError
                    // calls below.
                    prefixLog = string.Format("PC:{0} Lane:{1} ", remotePCName, remoteLaneNumber);
                    // This extra CreateError call happens only when settingData was null, and its
                    // result is not kept; returnMessage comes from the next line.
                    if (clientRequest.ldo != null && clientRequest.ldo.settingData == null)
                        CreateError(new Exception("LDO Data from client is null"), MethodInfo.GetCurrentMethod());
                    returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
                }
            }
            return CreateActionResult();
        }

        [HttpPost]
        [Route("setGlobalLDOSetting")]
        [AccessPermission("SetGlobalLDOSetting")]
        public async Task<IHttpActionResult> SetGlobalLDOSetting(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: SetGlobalLDOSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            bool noError = false;
            VTApiRequestObject clientRequest = new VTApiRequestObject();

            // deserialize JSON object, if have exception
            try
            {
                clientRequest = JsonConvert.DeserializeObject<VTApiRequestObject>(obj.ToString());
                noError = true;
            }
            catch (Exception e)
            {
                returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
            }

            if (noError)
            {
                try
                {
                    // Unlike the per-oven save, settingData is always parsed here, so null or
                    // malformed data fails before the save and is reported by the catch.
                    string networkID = (string)JObject.Parse(clientRequest.ldo.settingData)["outputNetwork"];
                   
                    using (LDOModel ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
                    {
                        if (await ldoModel.SetGlobalLDOSetting(clientRequest.ldo.settingData))
                        {
                            LDOSettingForSystem ldoSettingForSystem = ldoModel.GetGlobalLDOSetting();
                            // Only the stored global setting is returned.
                            returnObject = new
                            {
                                globalSettingData = ldoSettingForSystem.settingData
                            };
                        }
                        else
                        {
                            returnMessage = CreateError(GARDANIXErrorManager.LDOError.SAVE_FAIL);
                        }
                    }

                }
                catch (Exception e)
                {
                    returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
                }
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Receives live output packets without authorization. The body carries ovenInfo with pcID,
        /// laneID and ovenName, a required liveOutputDataHeaderInfo, and an optional
        /// liveOutputDataInfo.
        /// </summary>
        [HttpPost]
        [Route("setLDOData")]
        [AllowAnonymous]
        public IHttpActionResult SetLDOData(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }
            bool noError = false;
            LiveOutputDataHeaderInfo liveOutputDataHeaderInfo = null;
            LiveOutputDataInfo liveOutputDataInfo = null; // keep null for header packets
            string pcID = "";
            string ovenName = "";
            int laneID = 0;
            // deserialize JSON object, if have exception
            try
            {
                // A missing ovenInfo, or a laneID that cannot be cast to int, throws here and
                // becomes the error response.
                pcID = (string) obj["ovenInfo"]["pcID"];
                laneID = (int) obj["ovenInfo"]["laneID"];
                ovenName = (string)obj["ovenInfo"]["ovenName"];
                liveOutputDataHeaderInfo = obj["liveOutputDataHeaderInfo"].ToObject<LiveOutputDataHeaderInfo>();
                // An absent liveOutputDataInfo leaves the value null, and that later decides that
                // the settings file is saved.
                if (obj["liveOutputDataInfo"] != null)
                {
                    liveOutputDataInfo = obj["liveOutputDataInfo"].ToObject<LiveOutputDataInfo>();
                }
                noError = true;
            }
            catch (Exception e)
            {
                returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
            }

            if (noError)
            {
                try
                {
                    using (LDOModel ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
                    {
                        // The model gets the shared lock object and the shared list, so it works
                        // on the same state this method locks.
                        ldoModel.LDOLock = _sysLock;
                        ldoModel.CurrentLDOSettingList = CurrentLDOSettingList;

                        bool isCurrentFileChanged;
                        // The lookup, the processing and the file save all run under one lock, so
                        // concurrent packets cannot interleave changes to the list or overlap
                        // writes of the file.
                        lock (_sysLock)
                        {
                          // A setting matches only when PC, lane and oven name are all equal; the
                          // first match is used.
                          LDOSetting oldLdoSetting = CurrentLDOSettingList.FirstOrDefault(s => s.PCID == pcID && s.LaneID == laneID && s.OvenName == ovenName);
                          if (oldLdoSetting == null)
                              oldLdoSetting = new LDOSetting(); // create fake empty
                          // A non-empty return string is an error message. An empty or null one
                          // means success, and isCurrentFileChanged then decides whether the save
                          // below is needed.
                          string result = ldoModel.ProcessLDOData(oldLdoSetting, liveOutputDataHeaderInfo, liveOutputDataInfo, pcID, laneID, ovenName, out isCurrentFileChanged);
                          if (!String.IsNullOrEmpty(result))
                          {
                              returnMessage = CreateError(result);
                          }
                          else
                          {
                              // only save when 
                              // Setting Data, or detect silver metal change
                              if (liveOutputDataInfo == null || isCurrentFileChanged)
                              {
                                  // The file is saved after every header packet and after data
                                  // packets for which the model reports isCurrentFileChanged;
                                  // other data packets leave it as it is.
                                  SaveCurrentLDOSetting();
                              }

                              returnObject = new
                              {
                                  error = OK_TEXT
                              };
                          }
                        }
                    }
                }
                catch (Exception e)
                {
                    returnMessage = CreateError(e, MethodInfo.GetCurrentMethod());
                }
            }

            return CreateActionResult();
        }

        /// <summary>
        /// Overwrites the whole file with the current list as JSON, and its one caller holds
        /// _sysLock. The folder must already exist, which LoadCurrentLDOSetting ensures; otherwise
        /// WriteAllText throws and SetLDOData reports the error.
        /// </summary>
        private void SaveCurrentLDOSetting()
        {
            string tmpLDOFilePath = AppDomain.CurrentDomain.BaseDirectory + @"/App_Data/PrivateLog/" + CURRENT_LDO_SETTING_LIST_LOG_FILE;
            string jsonData = JsonConvert.SerializeObject(CurrentLDOSettingList);
            File.WriteAllText(tmpLDOFilePath, jsonData);
        }

        /// <summary>
        /// Rebuilds CurrentLDOSettingList from the saved file, or starts it empty when there is no
        /// file. It replaces the list reference rather than its contents, so a model given the old
        /// reference keeps the old list.
        /// </summary>
        public static void LoadCurrentLDOSetting()
        {
            string logDir = AppDomain.CurrentDomain.BaseDirectory + @"/App_Data/PrivateLog/";
            // Creating the folder here is what lets SaveCurrentLDOSetting write to it later.
            if (!Directory.Exists(logDir))
                Directory.CreateDirectory(logDir); // create folder if not exist for log files

            string tmpLDOFilePath = AppDomain.CurrentDomain.BaseDirectory + @"/App_Data/PrivateLog/" + CURRENT_LDO_SETTING_LIST_LOG_FILE;
            if (File.Exists(tmpLDOFilePath))
            {
                string jsonData = File.ReadAllText(tmpLDOFilePath);
                CurrentLDOSettingList = JsonConvert.DeserializeObject<List<LDOSetting>>(jsonData);
            }
            else
            {
                CurrentLDOSettingList = new List<LDOSetting>();
            }
        }
    }
}
