/*
 * Serves authenticated POST endpoints under api/vtconfigs that read, save and delete the caller's
 * task note and setting text, read and update system-wide settings, and trigger a server
 * restart-and-clean. Each action writes its payload to the inherited returnObject, or an error to
 * returnMessage, and ends with CreateActionResult, so successes and failures share one response
 * path. Most actions first call PrepareBeforeCallWebApi(true) and return at once if it fails, then
 * write a trace line when IS_GET_LOG is set. Database work goes through a ConfigModel disposed at
 * the end of each request, mostly opened on the login database connection string. Global setting
 * data is cached in MyStatic.MyGlobalSettingData after its first load, and measure units are read
 * from MyStatic.GlobalMeasureUnits, so a unit change leads to RestartAndCleanServer.
 */
using System;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXFileIO.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GARDANIX.Web.Controllers.Taltatia {
    /// <summary>
    /// The class-level Authorize requires an authenticated user for every action except the two
    /// marked AllowAnonymous, GetSingleDashboardSetting and GetSystemDefaultLanguage;
    /// AccessPermission tags each action with its own permission name.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/vtconfigs")]
    public class VTConfigController : BaseApiController {
        #region TaskNote
        /// <summary>
        /// Sets the inherited isNeedKICHUBDatabase flag to false when the controller is built,
        /// before any action runs.
        /// </summary>
        public VTConfigController() {
            isNeedKICHUBDatabase = false;
        }

        /// <summary>
        /// Returns only the taskNoteData part of the caller's stored user setting as taskNote, with
        /// OK_TEXT as messageCode.
        /// </summary>
        [HttpPost]
        [Route("getUserTaskNote")]
        [AccessPermission("GetUserTaskNote")]
        public IHttpActionResult GetUserTaskNote() {
            // When preparation fails, the action returns straight away, before logging or any
            // database access.
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: getUserTaskNote", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try {
                // The user name comes from the authenticated identity and not from the request
                // body, so the lookup is always for the caller's own record.
                string userName = User.Identity.Name;
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    string userData = CM.GetUserSetting(userName).taskNoteData;
                    returnObject = new {
                        taskNote = userData,
                        messageCode = OK_TEXT
                    };
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// A null body or a body without taskNoteData leaves taskNoteData as the empty string, and
        /// that empty string is what gets passed to SaveUserTaskNote.
        /// </summary>
        [HttpPost]
        [Route("saveUserTaskNote")]
        [AccessPermission("SaveUserTaskNote")]
        public async Task<IHttpActionResult> SaveUserTaskNote(JObject obj) {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: saveUserTaskNote", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            string taskNoteData = "";
            if (obj != null && obj["taskNoteData"] != null) {
                // Convert.ToString on a JToken gives the bare value for a JSON string and the JSON
                // text for an object or array, so non-string notes are stored as their JSON text.
                taskNoteData = Convert.ToString(obj["taskNoteData"]);
            }
            try {
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    UserSetting userSetting = new UserSetting {
                        userName = User.Identity.Name,
                        taskNoteData = taskNoteData
                    };
                    await CM.SaveUserTaskNote(userSetting);
                    returnObject = new {
                        messageCode = OK_TEXT
                    };
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Only the user name is set on the UserSetting passed in, which is enough to identify
        /// whose note to delete.
        /// </summary>
        [HttpPost]
        [Route("deleteUserTaskNote")]
        [AccessPermission("DeleteUserTaskNote")]
        public async Task<IHttpActionResult> DeleteUserTaskNote() {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: deleteUserTaskNote", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try {
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    UserSetting userSetting = new UserSetting {
                        userName = User.Identity.Name,
                    };
                    // A false result from DeleteUserTaskNote sets returnMessage to FAIL_TEXT and
                    // leaves returnObject unset, so the client gets the failure text and no
                    // messageCode.
                    if (await CM.DeleteUserTaskNote(userSetting)) {
                        returnObject = new {
                            messageCode = OK_TEXT
                        };
                    } else {
                        returnMessage = FAIL_TEXT;
                    }
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }
        #endregion

        #region UserSetting
        /// <summary>
        /// Returns the caller's raw setting text together with the global measure units and
        /// GetVantageMode(), so one call gives the client both per-user and global unit data.
        /// </summary>
        [HttpPost]
        [Route("getUserSetting")]
        [AccessPermission("GetUserSetting")]
        public IHttpActionResult GetUserSetting() {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: getUserSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try {
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    string userName = User.Identity.Name;
                    string userData = CM.GetUserSettingData(userName);
                    returnObject = new {
                        settingData = userData,
                        unit = new {
                            measureUnit = MyStatic.GlobalMeasureUnits,
                            vantageMode = GetVantageMode()
                        },
                        messageCode = OK_TEXT
                    };
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        [HttpPost]
        [Route("saveUserSetting")]
        [AccessPermission("SaveUserSetting")]
        public async Task<IHttpActionResult> SaveUserSetting(JObject obj) {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: saveUserSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            string settingData = "";
            bool isNeedRestart = false;
            if (obj != null && obj["settingData"] != null) {
                // The setting text is stored as one opaque string; the controller does not parse
                // or check its contents.
                settingData = (string)obj["settingData"];
            }

            try {

                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    //save last value
                    UserSetting userSetting = new UserSetting {
                        userName = User.Identity.Name,
                        settingData = settingData
                    };

                    // The user name again comes from the authenticated identity, so a caller can
                    // only overwrite their own setting.
                    await CM.SaveUserSetting(userSetting);

                    // returnObject is built before the optional restart, so the response content
                    // is already fixed while RestartAndCleanServer is awaited.
                    returnObject = new {
                        messageCode = OK_TEXT,
                        isNeedRestart = isNeedRestart
                    };

                    if (isNeedRestart) {
                        await CM.RestartAndCleanServer();
                    }
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Same flow as DeleteUserTaskNote, but for the whole user setting: a false result becomes
        /// FAIL_TEXT in returnMessage.
        /// </summary>
        [HttpPost]
        [Route("deleteUserSetting")]
        [AccessPermission("DeleteUserSetting")]
        public async Task<IHttpActionResult> DeleteUserSetting() {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: deleteUserSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try {
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    UserSetting userSetting = new UserSetting {
                        userName = User.Identity.Name,
                    };
                    if (await CM.DeleteUserSetting(userSetting)) {
                        returnObject = new {
                            messageCode = OK_TEXT
                        };
                    } else {
                        returnMessage = FAIL_TEXT;
                    }
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }
        #endregion

        #region Single Dashboard Config
        /// <summary>
        /// Loads global setting data from the database only while MyStatic.MyGlobalSettingData is
        /// null, then returns that one shared instance on every later call. Callers that change its
        /// fields change the cached copy that all requests see. This ConfigModel is built without
        /// the login connection string, unlike the other actions here.
        /// </summary>
        private ConfigModel.GlobalSettingData GetGlobalSettingData() {
            if (MyStatic.MyGlobalSettingData == null) {
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel()) {
                    MyStatic.MyGlobalSettingData = CM.GetGlobalSettingData();
                }
            }
            return MyStatic.MyGlobalSettingData;
        }

        /// <summary>
        /// Answers without authentication and ignores its body; it returns the cached global
        /// setting data as globalSettingData.
        /// </summary>
        [HttpPost]
        [Route("getSingleDashboardSetting")]
        [AllowAnonymous]
        public IHttpActionResult GetSingleDashboardSetting(JObject obj) {
            try {
                var data = GetGlobalSettingData();
                returnObject = new {
                    globalSettingData = data
                };
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        [HttpPost]
        [Route("setSingleDashboardSetting")]
        [AccessPermission("SaveGlobalSetting")]
        public IHttpActionResult SetSingleDashboardSetting(JObject obj) {
            try {
                // A missing globalSettingData or singleDashboard key makes this indexer chain
                // throw, and the catch turns that into an error response before anything is
                // changed.
                string singleDashboard = obj["globalSettingData"]["singleDashboard"].ToString();
                var globalSetting = GetGlobalSettingData();
                // The cached object is changed before SetGlobalSettingData runs, so if that save
                // throws, the in-memory value already holds the new SingleDashboard.
                globalSetting.SingleDashboard = singleDashboard;
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel()) {
                    CM.SetGlobalSettingData(globalSetting);
                }
                returnObject = new {
                    messageCode = OK_TEXT,
                    isNeedRestart = false
                };

            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }
        #endregion

        #region Global Setting

        /// <summary>
        /// Answers without authentication and ignores its body; it returns the system default
        /// language and the language list nested in settingData.
        /// </summary>
        [HttpPost]
        [Route("getSystemDefaultLanguage")]
        [AllowAnonymous]
        public IHttpActionResult GetSystemDefaultLanguage(JObject obj) {
            try {
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    string userData = CM.GetSystemDefaultLanguage();
                    var listLanguage = CM.GetListLanguage();
                    returnObject = new {
                        settingData = new {
                            localization = userData,
                            listLanguage = listLanguage
                        }
                    };
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Reads only the static MyStatic.GlobalMeasureUnits and makes no database call.
        /// </summary>
        [HttpPost]
        [Route("getUnitSetting")]
        [AccessPermission("GetUnitSetting")]
        public IHttpActionResult GetUnitSetting(JObject obj) {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: getUnitSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try {
                returnObject = new {
                    settingData = new {
                        unit = MyStatic.GlobalMeasureUnits
                    }
                };
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Combines four ConfigModel reads (login timeout, default language, language list,
        /// usingLDO) with the static measure units into one settingData object.
        /// </summary>
        [HttpPost]
        [Route("getGlobalSetting")]
        [AccessPermission("GetGlobalSetting")]
        public IHttpActionResult GetGlobalSetting(JObject obj) {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: getUserSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try {
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    int loginTimeout = CM.GetLoginTimeoutConfigFromSystem();
                    string userData = CM.GetSystemDefaultLanguage();
                    var listLanguage = CM.GetListLanguage();
                    int usingLDO = CM.GetUsingLDO();
                    returnObject = new {
                        settingData = new {
                            loginTimeout = loginTimeout,
                            localization = userData,
                            listLanguage = listLanguage,
                            unit = MyStatic.GlobalMeasureUnits,
                            usingLDO = usingLDO
                        }
                    };
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        [HttpPost]
        [Route("saveGlobalSetting")]
        [AccessPermission("SaveGlobalSetting")]
        public async Task<IHttpActionResult> SaveGlobalSetting(JObject obj) {
            if (!PrepareBeforeCallWebApi(true)) return CreateActionResult();
            if (IS_GET_LOG) {
                GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: saveUserSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try {
                // Expects the body to hold a global object; if it is missing, the first indexer
                // throws and the catch reports the error before any setting is written.
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    bool isNeedRestart = false;
                    //kiem tra login timeout
                    float loginTimeout;
                    int usingLDO;
                    // A missing or unparsable value makes TryParse leave 0, and that 0 is still
                    // saved. For example, usingLDO "abc" calls SetUsingLDO(0).
                    float.TryParse((string)obj["global"]["loginTimeout"], out loginTimeout);
                    Int32.TryParse((string)obj["global"]["usingLDO"], out usingLDO);
                    CM.SetUsingLDO(usingLDO);
                    CM.SetSystemDefaultLanguage((string)obj["global"]["defaultLanguage"]);
                    // The result of the login-timeout check sets the first value of isNeedRestart;
                    // the unit check below can only turn it on, never back off.
                    isNeedRestart = CM.CheckAndSetLoginTimeoutConfig(loginTimeout);
                    // The unit block is optional. When it is present, all four keys must be
                    // numeric strings, because Int32.Parse throws on null or non-numeric text. The
                    // catch then reports an error after LDO, language and timeout were already
                    // saved.
                    if (obj["global"]["unit"] != null) {
                        int distanceUnit = Int32.Parse((string)obj["global"]["unit"]["distance"]);
                        int temperatureUnit = Int32.Parse((string)obj["global"]["unit"]["temperature"]);
                        int conveyorSpeedUnit = Int32.Parse((string)obj["global"]["unit"]["conveyorSpeed"]);
                        int weightUnit = Int32.Parse((string)obj["global"]["unit"]["weight"]);
                        //this check to improve for continue apply variable change
                        if (isUnitSettingChange(distanceUnit, temperatureUnit, conveyorSpeedUnit, weightUnit)) {
                            isNeedRestart = true;
                            CM.SetMeasureUnits(distanceUnit, temperatureUnit, conveyorSpeedUnit, weightUnit);
                            CM.ApplyMeasureUnits();
                        }
                    }
                    returnObject = new {
                        messageCode = OK_TEXT,
                        isNeedRestart = isNeedRestart
                    };

                    // The restart is awaited inside the request, after returnObject already
                    // reports isNeedRestart as true.
                    if (isNeedRestart) {
                        await CM.RestartAndCleanServer();
                    }
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Compares each incoming unit with the matching field of MyStatic.GlobalMeasureUnits and
        /// returns true if any one of the four differs.
        /// </summary>
        private bool isUnitSettingChange(int distanceUnit, int temperatureUnit, int conveyorSpeedUnit, int weightUnit) {
            bool distanceChange = MyStatic.GlobalMeasureUnits.Distance != distanceUnit;
            bool temperatureChange = MyStatic.GlobalMeasureUnits.Temperature != temperatureUnit;
            bool conveyorSpeedChange = MyStatic.GlobalMeasureUnits.ConveyorSpeed != conveyorSpeedUnit;
            bool weightChange = MyStatic.GlobalMeasureUnits.Weight != weightUnit;
            return (distanceChange || temperatureChange || conveyorSpeedChange || weightChange);
        }

        /// <summary>
        /// Runs the same RestartAndCleanServer that the save actions use, on demand; any exception
        /// it throws becomes an error response.
        /// </summary>
        [HttpPost]
        [Route("restartAndCleanServer")]
        [AccessPermission("RestartAndCleanServer")]
        public async Task<IHttpActionResult> RestartAndCleanServer() {
            try {
                using (var CM = new GARDANIX.Web.Models.Business.ConfigModel(DataLayer.GardanixContext.GetLoginDBConnectionString())) {
                    await CM.RestartAndCleanServer();
                    returnObject = new {
                        messageCode = OK_TEXT
                    };
                }
            } catch (Exception ex) {
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return CreateActionResult();
        }
        #endregion
    }
}
