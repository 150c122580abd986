/*
 * Admin tool endpoints: a profile list request wrapped in the server-busy flag and log lines, and
 * a system status report for troubleshooting. GetSystemStatusReport wraps the object built by
 * GenerateSystemStatusReport with the current local time. That object gathers MAC addresses, the
 * NUC serial number, installation details, free space on fixed drives, server start time, hardware
 * status, database type and sizes, internet connectivity and dongle limits. These come from
 * AdminToolModel, DatabaseUtilityModel and the base controller, and DisplaySizeOfDisk formats the
 * drive sizes.
 */
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.Taltatia;
using GARDANIX.Web.Utility;
using GARDANIXDataStructure;
using GARDANIXDongle;
using GARDANIXErrorManager;
using GARDANIXFileIO.Log;
using GARDANIXUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Configuration;
using System.Web.Http;

namespace GARDANIX.Web.Controllers.Taltatia
{
    /// <summary>
    /// ip for profile admin tool website
    /// </summary>
    [Authorize]
    [RoutePrefix("api/vtAdminTool")]
    public class VTProfileAdminToolController : BaseApiController
    {
        /// <summary>
        /// rewirte for profile
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("deleteProfiles")]
        [AccessPermission("DeleteProfiles")]
        public IHttpActionResult DeleteProfiles(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: deleteProfiles", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            // Begin and End lines go to the server-busy log on either side of the flag change.
            GARDANIXUtility.LogManager.WriteServerBusyLog("DeleteProfiles: Begin");

            // IsServerBusying stays true while the request is handled and is cleared after both
            // catch blocks, so a caught failure still resets it.
            IsServerBusying = true;
            try
            {
                // A missing dataList throws here and is reported by the general catch.
                List<ProfileDataViewModel> dataList =
                obj["dataList"].ToObject<List<ProfileDataViewModel>>();
                List<Guid> profileIDList = dataList.Select(p => p.ProfileID).ToList();
                using (ProfileModel profileModel = new ProfileModel())
                {
                }

                returnObject = OK_TEXT;
            }
            catch (GARDANIXException ex)
            {
                returnMessage = CreateError(ex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            IsServerBusying = false;

            GARDANIXUtility.LogManager.WriteServerBusyLog("DeleteProfiles: End");
            return CreateActionResult();
        }
        

        /// <summary>
        /// Formats a size given in megabytes: below 1024 it stays whole megabytes, otherwise it
        /// becomes gigabytes with two decimals. Example: 512 gives "512 MB"; 2560 gives 2560/1024.0
        /// = 2.5, shown as "2.50 GB".
        /// </summary>
        private static string DisplaySizeOfDisk(long sizeInMB)
        {
            string result = "";
            if (sizeInMB < 1024)
            {
                result = String.Format("{0} MB", sizeInMB);
            }
            else
            {
                double sizeInGB = sizeInMB/1024.0;
                result = String.Format("{0:f2} GB", sizeInGB);
            }
            return result;
        }

        /// <summary>
        /// generate system status report
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("getSystemStatusReport")]
        [AccessPermission("GetSystemStatusReport")]
        public IHttpActionResult GetSystemStatusReport(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: getSystemStatusReport", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            try
            {
                // The report time is the server's local time as a default-format string.
                var lastUpdateDateTime = DateTime.Now.ToString();
                var version = "";


                returnObject = new
                {
                    lastUpdate = lastUpdateDateTime,
                    version = version,
                    report = GenerateSystemStatusReport()
                };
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

        /// <summary>
        /// Generate the system status report, with some SYSTEM information to assit troubleshooting
        /// </summary>
        /// <returns></returns>
        public object GenerateSystemStatusReport()
        {
            // Collects the report fields into locals and returns them together as one anonymous
            // object; any failure is passed to CreateError and rethrown to the caller.
            List<AdminToolModel.SimpleMACAddress> macAddressList = new List<AdminToolModel.SimpleMACAddress>();
            string nucSN;
            string installVersion;
            string installDate;
            List<string> fixedDiskList = new List<string>();
            string serverStart;
            AdminToolModel.SimpleHardwareStatus hardwareStatus = null;
            string dbType;
            List<string> databaseList = new List<string>();

            // Locals with no initial value are assigned inside the try block; because both catch
            // blocks rethrow, the return statement can use them.
            bool internetConnection;
            int numberOfExpireDay = 0;
            int numberOfUsers = 0;
            int numberOfOven = 0;

            try
            {

                using (AdminToolModel adminToolModel = new AdminToolModel())
                {
                    macAddressList.AddRange(adminToolModel.GetMacAddressList());
                    nucSN = adminToolModel.GetNUCSerialNumber();
                    installVersion = adminToolModel.GetInstallationVersion();
                    installDate = adminToolModel.GetInstallationDate();

                    // disk
                    DriveInfo[] allFileDrives = DriveInfo.GetDrives();
                    List<FixedDrivesInfo> fixedDrivesInfoList = new List<FixedDrivesInfo>();

                    foreach (DriveInfo driveInfo in allFileDrives)
                    {
                        // Only drives that are ready and fixed are listed, and the figure is free
                        // space, not total size.
                        if (driveInfo.IsReady && driveInfo.DriveType == DriveType.Fixed)
                        {
                            // A drive name such as C:\ is cut at the colon, leaving C. With 1536
                            // MB free the entry reads "C: 1.50 GB".
                            string driveLetter = driveInfo.Name.Split(':')[0];
                            // Bytes are divided by 1024 twice with integer division, so partial
                            // megabytes are dropped before formatting.
                            string diskSize = DisplaySizeOfDisk(driveInfo.AvailableFreeSpace / 1024 / 1024);
                            fixedDiskList.Add(String.Format("{0}: {1}", driveLetter, diskSize));
                        }
                    }

                    // server start time
                    serverStart = BaseApiController.ServerStartTime.ToString();

                    hardwareStatus = adminToolModel.GetHardwareStatus();

                    // Database type
                    dbType = adminToolModel.GetDBType();

                    // database list process
                    using (DatabaseUtilityModel dbUtilityModel = new DatabaseUtilityModel())
                    {
                        var dbList = dbUtilityModel.GetAllVantageDB();
                        foreach (DatabaseInstanceInfo dbInfo in dbList)
                        {
                            // Each database becomes "name: size", with the size as
                            // DatabaseInstanceInfo reports it.
                            databaseList.Add(String.Format("{0}: {1}", dbInfo.DatabaseName, dbInfo.Size));
                        }
                    }

                    // internet connection
                    internetConnection = AdminToolModel.CheckForInternetConnection();

                    // dongle status
                    GardanixHubOption gardanixDongleOption = BaseApiController.GardanixDongleModel.GetDongleOption();
                    // trialExpireDay in the report is a flag: 1 when the dongle option is
                    // ProfileOnly, otherwise 0.
                    if (gardanixDongleOption.ProfileOnly)
                    {
                        numberOfExpireDay = 1;
                    }
                    else
                    {
                        numberOfExpireDay = 0;
                    }
                    numberOfUsers = gardanixDongleOption.NumberOfUser;
                    numberOfOven = gardanixDongleOption.NumberOfOven;
                }


            }
            catch (GARDANIXException kex)
            {
                // The error is passed to CreateError and the exception rethrown, so
                // GetSystemStatusReport's own catch sets returnMessage.
                CreateError(kex);
                throw;
            }
            catch (Exception ex)
            {
                CreateError(ex, MethodInfo.GetCurrentMethod());
                throw;
            }

            return new
            {
                macAddress = macAddressList,
                nucSN = nucSN,
                installedVersion = installVersion,
                installationDate = installDate,
                diskList = fixedDiskList,
                serveStartTime = serverStart,
                hardwareStatus = hardwareStatus,
                dbType = dbType,
                dbList = databaseList,
                hasInternetConnection = internetConnection,
                trialExpireDay = numberOfExpireDay,
                numberOfUser = numberOfUsers,
                numberOfOven = numberOfOven
            };
        }
    }
}
