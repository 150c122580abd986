/*
 * Serves the auto backup screen: reading and saving the schedule and folder, and recording,
 * reading and acknowledging backup errors. Each endpoint opens an AutoBackupRestoreModel on
 * BackupRestoreModel.GetBackupFolder() and disposes it at the end. Reading and saving are paired.
 * A folder left blank on save stores the default folder with IsUseDefaultBackupFolder set, and on
 * read that flag turns the folder back into an empty string for the client. Error reports arrive
 * through an anonymous, password-checked endpoint, and the screen later fetches the latest error
 * and acknowledges it.
 */
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility;
using GARDANIXDataStructure;
using GARDANIXUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Web.Http;

namespace GARDANIX.Web.Controllers.Taltatia
{
    /// <summary>
    /// Controller for auto backup
    /// </summary>
    [RoutePrefix("api/vtAutoBackup")]
    public class VTAutoBackupController : VTLocalSQLUtilityController
    {
        /// <summary>
        /// Get current auto backup setting
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("getAutoBackupSetting")]
        [AccessPermission("GetAutoBackupSetting")]
        public IHttpActionResult GetAutoBackupSetting(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            try
            {
                using (AutoBackupRestoreModel ardm = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
                {
                    AutoBackupSetting ab = ardm.GetAutoBackupSetting();
                    // Fills the time-of-day text from the stored setting before it is returned;
                    // the save path calls GenerateTimeOfDay instead.
                    ab.GenerateTimeOfDayString();

                    // update backup folder for show "(default)" in display if is default folder
                    ab = new AutoBackupSetting(ab);
                    // The folder is blanked on a new instance built from the loaded one, not on
                    // the loaded instance itself.
                    if (ab.IsUseDefaultBackupFolder)
                    {
                        ab.BackupFolder = String.Empty;
                    }

                    returnObject = ab;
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

        /// <summary>
        /// Save auto backup setting
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("setAutoBackupSetting")]
        [AccessPermission("SetAutoBackupSetting")]
        public IHttpActionResult SetAutoBackupSetting(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            try
            {
                using (AutoBackupRestoreModel ardm = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
                {
                    // auto backup setting
                    AutoBackupSetting ab = obj.ToObject<AutoBackupSetting>();

                    // Derives the time-of-day value from the request data before the folder is
                    // checked and the setting saved.
                    ab.GenerateTimeOfDay();

                    // if blank set default back up folder
                    if (String.IsNullOrEmpty(ab.BackupFolder))
                    {
                        // An empty or null folder selects the default folder, which
                        // GetAutoBackupSetting later reports as blank again.
                        ab.IsUseDefaultBackupFolder = true;
                        ab.BackupFolder = BackupRestoreModel.GetDefaultBackupFolder();
                    }
                    else
                    {
                        ab.IsUseDefaultBackupFolder = false;
                    }


                    string folderAccessError = String.Empty;
                    // Nothing is saved and the backup thread is not started unless the folder
                    // check passes; on failure, the text the check wrote into folderAccessError
                    // becomes the error.
                    if (AutoBackupRestoreModel.CheckFolderAccessable(ab, ref folderAccessError))
                    {
                        ardm.SetAutoBackupSetting(ab);
                        // Started only after the new setting has been saved.
                        ardm.StartAutoBackupThread();

                        returnObject = OK_TEXT;
                    }
                    else
                    {
                        returnMessage = CreateError(folderAccessError);
                    }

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

        /// <summary>
        /// VTInstallationHelperController will call this API only.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("setAutoBackupError")]
        public IHttpActionResult SetAutoBackupError(JObject obj)
        {
            // This endpoint skips authorization, so the password in the body is checked first,
            // before PrepareBeforeCallWebApi; a wrong password returns error ADA001.
            VTInstallationHelperController vtInstallationHelperController = new VTInstallationHelperController();
            if (!vtInstallationHelperController.CheckPassword(obj))
            {
                returnMessage = CreateError("ADA001", "Wrong password");
                return CreateActionResult();
            }

            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            try
            {
                // auto backup setting
                List<AutoBackupError> autoBackupErrors = obj["backupErrorList"].ToObject<List<AutoBackupError>>();

                using (AutoBackupRestoreModel ardm = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
                {
                    // A missing backupErrorList makes the line above throw, and the general catch
                    // turns that into an error response; an empty list stores nothing and still
                    // returns OK_TEXT.
                    foreach (var autoBackupError in autoBackupErrors)
                    {
                        // CreateError is used here only to look up text. Its JSON result is
                        // parsed, and the errorMessage field becomes the stored message for that
                        // error code.
                        JObject errorJObject = JObject.Parse(CreateError(autoBackupError.ErrorCode));
                        autoBackupError.Message = errorJObject["errorMessage"].ToString();
                        ardm.AddAutoBackupError(autoBackupError);
                    }

                    returnObject = OK_TEXT;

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

        /// <summary>
        /// VTInstallationHelperController will call this API only.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("getAutoBackupError")]
        [AccessPermission("GetAutoBackupError")]
        public IHttpActionResult GetAutoBackupError(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            // since C# remote login check do not wait for new user-password is saved (remoteLoginRole set changethis.$http) to database 
            if ((bool) obj["isFirstTime"])
            {
                // Blocks the request thread for two seconds, and only when the client marks the
                // call as the first one.
                Thread.Sleep(2000);
            }


            try
            {
                using (AutoBackupRestoreModel ardm = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
                {
                    AutoBackupError ae = ardm.GetLastAutoBackupError();

                    // When no error is recorded, the client gets OK_TEXT instead of an error
                    // object.
                    if (ae != null)
                    {
                        returnObject = ae;
                    }
                    else
                    {
                        returnObject = OK_TEXT;
                    }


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

        /// <summary>
        /// VTInstallationHelperController will call this API only.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("ackAutoBackupError")]
        [AccessPermission("AckAutoBackupError")]
        public IHttpActionResult AckAutoBackupError(JObject obj)
        {
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }

            try
            {
                using (AutoBackupRestoreModel ardm = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
                {
                    // The whole request body is read as the AutoBackupError to acknowledge.
                    AutoBackupError ae = obj.ToObject<AutoBackupError>();
                    ardm.AcknowledgeAutoBackupError(ae);

                    returnObject = OK_TEXT;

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
    }
}
