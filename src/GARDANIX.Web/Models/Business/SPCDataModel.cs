/*
 * Serves SPC chart setup for the web layer: lists ovens, lists the products recorded for an oven,
 * and reads or saves the SPC spec setting for an oven and product pair. When no setting is stored,
 * it builds a default one listing every spec that ProcessWindowModel offers the user. Managers are
 * created per call inside using blocks, while settings go through the inherited profile manager.
 */
using GARDANIX.Web.Utility;
using GARDANIXDataStructure;
using GARDANIXDataStructure.CustomeException;
using GARDANIXDataStructure.SPC;
using GARDANIXDataStructure.SPC.Serialization.Json;
using GARDANIXDatabaseModels.DataAccessBusiness;
using GARDANIXDataStructure.VTDash;
using GARDANIXErrorManager;
using GARDANIXPredictionCrossPlatform;
using GARDANIXPredictionCrossPlatform.ReturnPack;
using GARDANIXDatabaseModelSQLServer.DataAccessBusiness;
using Ocp.Utility.Security;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Web;
using GARDANIXDataStructure.SPC.Boundary;

namespace GARDANIX.Web.Models.Business
{
    public class SPCDataModel : ProfileModel
    {
        public List<DashBoardOvens> GetOvens()
        {
            List<DashBoardOvens> Result = null;
            try
            {
                // The manager is disposed on leaving the block; the catch only rethrows, so the
                // original exception and stack pass to the caller.
                using (DaOvenMachineManager _DaOvenMachineManager = new DaOvenMachineManager())
                {
                    Result = _DaOvenMachineManager.GetOvenNameFromVPDataHeader();
                }
            }
            catch
            {
                throw;
            }
            return Result;
        }






        public async Task<List<ProductDataHeaderInfor>> GetProductByOvenID(Guid ovenID)
        {
            List<ProductDataHeaderInfor> Result = null;
            try
            {
                using (DaOvenMachineManager _DaOvenMachineManager = new DaOvenMachineManager())
                {
                    // The await sits inside the using block, so the manager is disposed only after
                    // the query task has finished.
                    Result = await _DaOvenMachineManager.GetProductDataHeaderInforByOvenID(ovenID);
                }
            }
            catch
            {
                throw;
            }
            return Result;
        }


        public async Task<SPCSetting> GetSPCSpecSetting(Guid ovenID, Guid productID, string userName = null)
        {
            SPCSetting result = await dbGARDANIXProfileManager.GetSPCSetting(ovenID, productID);

            // A setting with no stored JSON counts as missing; the fallback is built in memory and
            // not saved, and its other fields keep their defaults.
            if (result == null || string.IsNullOrEmpty(result.SPCSpecSettingJson)) //no seting is avalable
            {
                result = new SPCSetting()
                {
                    SPCSpecSetting = this.GetSPCSpec(userName)
                };
            }

            return result;
        }

        internal async Task<bool> SaveSpcSetting(SPCSetting sPCSetting)
        {
           return await dbGARDANIXProfileManager.AddOrUpdateSPCSetting(sPCSetting);
        }

        /// <summary>
        /// Makes one entry per available spec for the user, copying names and indexes and storing
        /// SpecType as an int; the ProcessWindowModel is disposed once the list is built.
        /// </summary>
        internal List<SPCSpecSetting> GetSPCSpec(string userName)
        {
            List<SPCSpecSetting> SPCSpecSetting = new List<SPCSpecSetting>();
            using (ProcessWindowModel PWModel = new ProcessWindowModel())
            {

                foreach (var item in PWModel.GetAvailableSpecList(userName))
                {
                    SPCSpecSetting.Add(new SPCSpecSetting
                    {
                        SpecName = item.SpecName,
                        SpecShortName = item.SpecShortName,
                        SpecType = (int)item.SpecType,
                        SpecTypeIndex = item.SpecTypeIndex,
                    });
                }
            }
            return SPCSpecSetting;
        }

        /// <summary>
        /// Gives the same default object that GetSPCSpecSetting falls back to.
        /// </summary>
        internal SPCSetting GetEmptySPCSpecSetting(string userName)
        {
            return new SPCSetting
            {
                SPCSpecSetting = this.GetSPCSpec(userName)
            };
        }
    }
}
