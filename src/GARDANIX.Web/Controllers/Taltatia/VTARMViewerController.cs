/*
 * Exposes an authorized endpoint that computes an oven's CPK and state timestamps over the past
 * week. It also has a static helper that refreshes oven data from the database in the background
 * and then pushes live oven data through the dashboard hub. Both paths build an OvenFactoryModel
 * around the one static liveOvenManager, so they share the same manager instance.
 */
using GARDANIX.Web;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility;
using KICARMViewerDll;
using KICARMViewerDll.Datatype;
using GARDANIXDataStructure;
using GARDANIXUtility;
using GARDANIXFileIO;
using GARDANIXFileIO.DataConverter;

using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Threading.Tasks;

using System.Web.Http;
using System.Windows;
using GARDANIXFileIO.Log;

namespace GARDANIX.Web.Controllers.Taltatia
{
    /// <summary>
    /// Webapi for ARM viewer, live output
    /// </summary>
    [Authorize]
    [RoutePrefix("api/vtARMViewer")]
    public class VTARMViewerController : BaseApiController
    {
        /// <summary>
        /// Length of the look-back window in days; GetOvenCpk subtracts it from the current time to
        /// get the start of the range.
        /// </summary>
        private const int DAY_TO_CALCULATE_CPK_FOR_OVEN = 7;

        /// <summary>
        /// Taken from MyStatic.MyLiveOvenManager when the class is initialized, then shared by
        /// every request and by the background refresh task.
        /// </summary>
        public static KICARMViewerDll.LiveOvenManager.LiveOvenManager liveOvenManager = GARDANIX.Web.Utility.MyStatic.MyLiveOvenManager;

        public static void UpdateOvenFromDatabase()
        {
            // The work runs on a separate task that is started below, so the caller returns at
            // once and never sees its exceptions; failures are handed to gardanixErrorManager
            // inside the task.
            Task t =
                new Task(
                    () =>
                    {
                        try
                        {
                            using (OvenFactoryModel ofm = new OvenFactoryModel(liveOvenManager))
                            {
                                // The database update runs before SendLiveOvenData, so the hub
                                // push comes after the refresh.
                                ofm.UpdateOvenFromDB();

                                GARDANIX.Web.Hubs.DashboardHub.SendLiveOvenData();
                            }
                         
                        }
                        catch (GARDANIXException ex)
                        {
                            gardanixErrorManager.GetErrorString("", ex);
                        }
                        catch (Exception ex)
                        {
                            MethodBase mb = MethodInfo.GetCurrentMethod();
                            gardanixErrorManager.GetErrorString("", ex, mb.DeclaringType.Namespace, mb.DeclaringType.Name,
                                mb.Name);
                        }
                    });
            t.Start();
        }

        /// <summary>
        ///  create CPK and state timestamp
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("getOvenCpk")]
        [AccessPermission("GetOvenCpk")]
        public IHttpActionResult GetOvenCpk(JObject obj)
        {
            // When base-class preparation fails, the response is returned without running the
            // endpoint body.
            if (!PrepareBeforeCallWebApi(true))
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: getOvenCpk", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            DateTime endTime = DateTime.Now;
            // The range is the last seven days ending now. Both ends are taken in local time,
            // converted to UTC, then turned into seconds by DBUtility.DateToSecs.
            DateTime startTime = endTime.AddDays(-DAY_TO_CALCULATE_CPK_FOR_OVEN);
            endTime = endTime.ToUniversalTime();
            startTime = startTime.ToUniversalTime();



            string ovenName = String.Empty;
            string ovenID = String.Empty;
            string pcID = String.Empty;

            try
            {
                // Only ovenIDForDisplay is passed to the model below, so it alone selects the
                // oven.
                ovenName = (string) obj["ovenName"];
                ovenID = (string) obj["ovenIDForDisplay"];
                pcID = (string) obj["pcID"];


                using (OvenFactoryModel ofm = new OvenFactoryModel(liveOvenManager))
                {
                    long dayStartSecs = DBUtility.DateToSecs(startTime);
                    long dayEndSecs = DBUtility.DateToSecs(endTime);

                    ofm.GARDANIX2000ReadOnlyIni = BaseApiController.gardanix2000ReadOnlyIni;
                    returnObject = ofm.CreateOvenCpkAndStateTimestamp(ovenID, dayStartSecs, dayEndSecs);
                }
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            // CreateActionResult builds the reply after returnObject or returnMessage has been set
            // above.
            return CreateActionResult();
        }
        
    }

}
