/*
 * Serves the HTTP POST calls an installer makes to create or upgrade the database, check whether
 * an upgrade is needed, list database names, drop all database instances and stop the SQL server,
 * or restart the web application. Most endpoints first call CheckPassword, which decrypts the
 * posted localPassword and compares it with the password stored in an INI file under App_Data.
 * Results are not returned directly: each endpoint sets the inherited returnObject or
 * returnMessage fields, and CreateActionResult builds the response from them. Long operations
 * raise IsServerBusying for their duration and write begin and end entries to the server-busy log.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using GARDANIX.Web.Models.Business;
using GARDANIXDataBusiness.BusinessLogic;
using Newtonsoft.Json.Linq;
using GARDANIXFileIO;
using GARDANIXFileIO.Helper;
using System.Threading;
using GARDANIX.Web.Models.DataClasses;
using System.Reflection;
using System.IO;
using Log = GARDANIXFileIO.Log;
using INI = GARDANIXFileIO.INI;

namespace GARDANIX.Web.Controllers.Taltatia
{
    /// <summary>
    /// The attribute lets requests through without authentication, so the password endpoints depend
    /// on CheckPassword alone, and ping needs nothing.
    /// </summary>
    [AllowAnonymous]
    [RoutePrefix("api/vtIntallationHelper")]
    public class VTInstallationHelperController : VTLocalSQLUtilityController
    {
        /// <summary>
        /// Both static fields are built once when the type loads, so the INI reader always points
        /// at this one path.
        /// </summary>
        private static readonly String PASSWORD_FILE = AppDomain.CurrentDomain.BaseDirectory + @"/App_Data/installationPassword.inp";
        private static readonly INI.IniFile storePassPath = new INI.IniFile(PASSWORD_FILE);
        [HttpPost]
        [Route("deleteAllAndCreateO2DB")]
        public IHttpActionResult deleteAllAndCreateO2DBFromInstallation(JObject obj)
        {
            returnMessage = FAIL_TEXT;
            return CreateActionResult();
        }

        [HttpPost]
        [Route("deleteAllO2DB")]
        public IHttpActionResult deleteAllO2DBFromInstallation(JObject obj)
        {
            returnMessage = FAIL_TEXT;
            return CreateActionResult();
        }

        [HttpPost]
        [Route("createO2Database")]
        public IHttpActionResult createO2DatabaseFromInstallation(JObject obj)
        {
            // A failed check is reported through returnObject, not returnMessage, so the caller
            // gets a normal response whose payload is the text "Wrong password".
            if (!CheckPassword(obj))
            {
                returnObject = "Wrong password";
                return CreateActionResult();
            }

            if (IS_GET_LOG)
            {
                Log.LogFile.WriteLog("Installation call: createO2Database", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            GARDANIXUtility.LogManager.WriteServerBusyLog("[Install] Create DB: Begin");

            // The busy flag is cleared after the try block. Because the last catch takes any
            // Exception, the flag is reset whether creation succeeds or fails.
            IsServerBusying = true;

            try
            {
                this._CreateO2Database();
            }
            catch (GARDANIXDataStructure.GARDANIXException ke)
            {
                returnMessage = CreateError(ke);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            IsServerBusying = false;
            GARDANIXUtility.LogManager.WriteServerBusyLog("[Install] Create DB: End");
            return CreateActionResult();

        }

        [HttpPost]
        [Route("updateO2DBScript")]
        public IHttpActionResult updateO2DBFromInstallation(JObject obj)
        {
            if (!CheckPassword(obj))
            {
                returnObject = "Wrong password";
                return CreateActionResult();
            }
            Log.LogFile.WriteLog("Installation call: updateO2DBScript", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);


            try
            {
                using (AdminToolModel server = new AdminToolModel())
                {
                    // Passing false to UpgradeDatabase yields an UpgradeDBStatusForUI, which is
                    // sent back as the payload.
                    UpgradeDBStatusForUI upStatus = server.UpgradeDatabase(false);

                    returnObject = upStatus;
                }
            }
            catch (GARDANIXDataStructure.GARDANIXException ke)
            {
                returnMessage = CreateError(ke);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            return CreateActionResult();

        }

        [HttpPost]
        [Route("checkNeedToUpgradeDB")]
        public IHttpActionResult CheckNeedToUpgradeDB(JObject obj)
        {
            if (!CheckPassword(obj))
            {
                returnObject = "Wrong password";
                return CreateActionResult();
            }

            Log.LogFile.WriteLog("Installation call: checkNeedToUpgradeDB", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);


            try
            {
                using (DatabaseUtilityModel server = new DatabaseUtilityModel())
                {
                    // int.Parse throws FormatException if either version string is not numeric;
                    // the general catch turns that into an error message.
                    int currentVersion = int.Parse(server.GetCurrentDatabaseVersion().version);
                    int upgradeVersion = int.Parse(GARDANIXDatabaseManagers.CURRENT_DATABASE_VERSION);

                    // With a hypothetical target of 20: current 18 or 19 gives "1", current 20
                    // gives "0", and current 21 gives the downgrade text. A current version below
                    // 18, such as 17, also falls to the downgrade text.
                    if (currentVersion >= 18 && currentVersion < upgradeVersion)
                    {
                        returnObject = "1"; //Need upgrade
                    }
                    else if (currentVersion == upgradeVersion)
                    {
                        returnObject = "0";//No need upgrade
                    }
                    else
                    {
                        returnObject = "Do not support downgrade database";
                    }
                }
            }
            catch (GARDANIXDataStructure.GARDANIXException ke)
            {
                returnMessage = CreateError(ke);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            return CreateActionResult();

        }


        [HttpPost]
        [Route("getAllDatabaseName")]
        public IHttpActionResult getAllDatabaseNameFromInstallation(JObject obj)
        {
            if (!CheckPassword(obj))
            {
                returnObject = "Wrong password";
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                Log.LogFile.WriteLog("Installation call: getAllDatabaseName", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }


            // There is no try/catch here, so any exception from the model or from the JSON
            // conversion propagates out of the action.
            using (DatabaseUtilityModel server = new DatabaseUtilityModel())
            {
                returnObject = server.GetAllDatabaseNameInSummaryDB();
                if(returnObject != null)
                {
                    String strReturn = "";
                    // The result is turned into a JObject so its fields can be read by name. For
                    // example, version 5 with databases A and B yields "Version: 5|Database:
                    // A|Database: B|", with a trailing separator after each entry.
                    JObject json = JObject.FromObject(returnObject);
                    if(json["version"] != null)
                    {
                        strReturn += "Version: " + (String)json["version"] + "|";
                    }
                    if (json["lsDatabase"] != null)
                    {
                        JArray arr = (JArray)json["lsDatabase"];
                        foreach (var data in arr)
                        {
                            if (data["DatabaseName"] != null)
                            {
                                strReturn += "Database: " + (String)data["DatabaseName"] + "|";
                            }
                        }
                    }
                    returnObject = strReturn;
                }
            }
            return CreateActionResult();
        }

        [HttpPost]
        [Route("lockServerAndStopSQL")]
        public IHttpActionResult LockServerAndStopSQL(JObject obj)
        {
            if (!CheckPassword(obj))
            {
                returnObject = "Wrong password";
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                Log.LogFile.WriteLog("Installation call: lockServerAndStopSQL", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            GARDANIXUtility.LogManager.WriteServerBusyLog("[Install] Stop SQL: Begin");
            IsServerBusying = true;
            // After the busy flag is raised, the thread waits two seconds before any database is
            // deleted.
            Thread.Sleep(2000);
            try
            {
                using (DatabaseUtilityModel server = new DatabaseUtilityModel())
                {
                    var databaseList = server.GetAllDatabase();

                    string message = "";

                    foreach (var databaseInfo in databaseList)
                    {
                        // Each instance is deleted by name and path. The out message is
                        // overwritten on every iteration and is never read afterwards.
                        server.DeleteDBInstance(new GARDANIXDataStructure.DatabaseInstanceInfo()
                        {
                            DatabaseName = databaseInfo.DBName,
                            DatabasePath = databaseInfo.DBPath
                        }, out message);
                    }

                    // The server is stopped only after every listed instance has been deleted. An
                    // exception during deletion skips the stop and goes straight to the catch.
                    server.StopServer();


                    returnObject = OK_TEXT;
                }
            }
            catch (GARDANIXDataStructure.GARDANIXException ke)
            {
                returnMessage = CreateError(ke);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            // Both catches handle every exception, so the flag is reset and the end log entry is
            // written on every path.
            IsServerBusying = false;
            GARDANIXUtility.LogManager.WriteServerBusyLog("[Install] Stop SQL: End");
            return CreateActionResult();


        }



        [HttpPost]
        [Route("restartServer")]
        public IHttpActionResult RestartServer(JObject obj)
        {
            if (!CheckPassword(obj))
            {
                returnObject = "Wrong password";
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                Log.LogFile.WriteLog("Installation call: restartServer", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            //reboot
            HttpRuntime.UnloadAppDomain();
            returnObject = OK_TEXT;
            return CreateActionResult();
        }


        [HttpPost]
        [Route("ping")]
        public IHttpActionResult Ping(JObject obj)
        {
            // This endpoint performs no password check and always answers 1, so an installer can
            // use it to see whether the application is responding.
            returnObject = 1;
            return CreateActionResult();
        }


        public bool CheckPassword(JObject obj)
        {
            bool returnValue = false;
            string password = "";
            // A missing body or missing localPassword leaves the password empty, which skips the
            // comparison and returns false.
            if(obj!= null && obj["localPassword"] != null)
            {
                password = (String)obj["localPassword"];
            }
            if (!String.IsNullOrEmpty(password))
            {
                // The posted value is expected to be encrypted. It is decrypted with a fixed key
                // and compared exactly with the password value in the "Intallation" section.
                password = StringCipher.Decrypt(password, "<decryption-key>");
                string line = storePassPath.IniReadValue("Intallation", "password");
                if (line != null && password == line)
                {
                    returnValue = true;
                }
            }
            // The password file is deleted on every call, whether the check matched, failed, or
            // was skipped. Later checks read from whatever file exists at that time.
            File.Delete(PASSWORD_FILE);
            return returnValue;
        }

    }
}
