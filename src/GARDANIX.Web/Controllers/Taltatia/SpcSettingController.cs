/*
 * Actions for the SPC specification settings page: listing ovens grouped by location, listing
 * products for an oven, reading the setting for an oven and product, and saving a setting. Each
 * request passes PrepareBeforeCallWebApi and then calls the one SPCDataModel that the constructor
 * creates and Dispose releases. Errors become returnMessage through CreateError, and every path
 * ends in CreateActionResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using GARDANIX.Web.Models.DataClasses.SPC;
using GARDANIXDataStructure;
using GARDANIXDataStructure.SPC;
using GARDANIXFileIO.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GARDANIX.Web.Controllers.Taltatia
{
    [RoutePrefix("api/SpcSetting")]
    [Authorize]
    public class SpcSettingController : BaseApiController
    {
        private SPCDataModel _sPCDataModel;

        public SpcSettingController()
        {
            _sPCDataModel = new SPCDataModel();
            // Set once here instead of in each action, before any PrepareBeforeCallWebApi call
            // reads it.
            isNeedKICHUBDatabase = false;
        }

        [HttpGet]
        [DeflateCompression]
        [Route("GetOvenList")]
        public IHttpActionResult GetOvenList()
        {
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetPageSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            try
            {
                // Builds a two-level list. Distinct (ComputerID, ComputerName) pairs become
                // locations, because anonymous types compare by value, and each location lists the
                // ovens with that ComputerID. Ovens O1 and O2 on computer A and O3 on computer B
                // give A (O1, O2) and B (O3). A computer ID seen with two names yields two
                // locations, each listing every oven of that ID.
                List<DashBoardOvens> resultData = _sPCDataModel.GetOvens();
                returnObject = new
                {
                    LocationList = resultData.Select(x =>
                            new
                            {
                                locationID = x.ComputerID,
                                locationName = x.ComputerName
                            }).Distinct().ToList().Select(l => new {
                                l.locationID,
                                l.locationName,
                                EquipmentList = resultData.Where(x => x.ComputerID == l.locationID).Select(o => new {
                                    equimentID = o.OvenID,
                                    equipmentName = o.OvenName,
                                    equipmentIndex = o.LaneID
                                })
                            }),
                    setting = _sPCDataModel.GetEmptySPCSpecSetting(User.Identity.Name)
                };
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }


        [HttpPost]
        [DeflateCompression]
        [Route("GetProductByOvenID")]
        public async Task<IHttpActionResult> GetProductByOvenID(JObject obj)
        {
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetProductByOvenID", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            try
            {
                // A body without ovenID sends Guid.Empty to the model; a value that is not a GUID
                // makes the Guid constructor throw and ends in the general catch.
                var ovenID = Guid.Empty;
                if (obj != null && obj["ovenID"] != null)
                {
                    ovenID = new Guid(obj["ovenID"].ToString());
                }
                var productByOvenID = await _sPCDataModel.GetProductByOvenID(ovenID);

                returnObject = productByOvenID.Select(x => new {
                    productID = x.ProductID,
                    productName = x.ProductName,
                });
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }


        [HttpPost]
        [DeflateCompression]
        [Route("GetCurenSetting")]
        public async Task<IHttpActionResult> GetCurrentSetting(JObject obj)
        {
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: GetProductByOvenID", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            try
            {
                // Either ID may be absent and then stays Guid.Empty; the setting is looked up for
                // that oven, that product and the current user.
                var ovenID = Guid.Empty;
                var productID = Guid.Empty;
                if (obj != null && obj["ovenID"] != null)
                {
                    ovenID = new Guid(obj["ovenID"].ToString());
                }

                if (obj != null && obj["productID"] != null)
                {
                    productID = new Guid(obj["productID"].ToString());
                }
                returnObject = await _sPCDataModel.GetSPCSpecSetting(ovenID, productID, User.Identity.Name);
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        [HttpPost]
        [DeflateCompression]
        [Route("SaveSetting")]
        public async Task<IHttpActionResult> SaveSetting(JObject obj)
        {
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: SaveSetting", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }

            try
            {
                // The whole body is deserialized as SPCSetting, so its property names must match
                // that class. On success, responseObject is set to an Ok result instead of filling
                // returnObject.
                SPCSetting spcSetting = JsonConvert.DeserializeObject<SPCSetting>(obj.ToString());
                await _sPCDataModel.SaveSpcSetting(spcSetting);
                responseObject = Ok();
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Calls the base Dispose first, then clears the model reference.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _sPCDataModel = null;
        }
    }
}
