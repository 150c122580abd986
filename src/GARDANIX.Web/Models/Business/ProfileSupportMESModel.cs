/*
 * Gives web callers a way to look up, by product, a matching stored thermal profile and return its
 * prediction results, and to fetch oven recipes through an MES REST client. Both lookup methods
 * build a filter request, pass its fields to the inherited profile manager's SearchProfile, take
 * only the first header returned, load that profile, run a prediction on it and wrap the outcome
 * in a return pack. The REST client is created in the constructor and disposed with the model.
 */
using GARDANIXDatabaseModels.DataAccessBusiness;
using GARDANIXDatabaseModels.DataModelsMES;
using GARDANIXDatabaseModels.DataModelsMES.OperationProcessing;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXDataStructure.MESData;
using GARDANIXDataStructure.RestAPI;
using GARDANIXErrorManager;
using GARDANIXPredictionCrossPlatform;
using GARDANIXPredictionCrossPlatform.ReturnPack;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Utility;
using Ocp.Utility.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading.Tasks;

namespace GARDANIX.Web.Models.Business
{
    /// <summary>
    /// Inherits the profile manager, the profile loading and the prediction methods and error state
    /// from ProfileModel, and adds one REST client instance.
    /// </summary>
    public class ProfileSupportMESModel : ProfileModel
    {
        /// <summary>
        /// Created once per model and released in Dispose, so GetRecipe can only be used before the
        /// model is disposed.
        /// </summary>
        protected readonly IDaMESRestAPI gardanixMESRestAPI;

        public ProfileSupportMESModel()
        {
            // GARDANIXException is rethrown unchanged, while any other failure while creating the
            // client is wrapped in one, so callers only need to catch that type.
            try
            {
                gardanixMESRestAPI = new KICMESRestAPI();
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
        }

        /// <summary>
        /// Retrieve process window information based on specify user and product through MES WIP
        /// </summary>
        /// <param name="userName">specify user name</param>
        /// <param name="product">specify product label name</param>
        /// <returns></returns>
        public object GetProcessWindow(string userName, string product)
        {
            object result = null;

            // Only the product and the paging are set; every other filter field keeps its default
            // and is passed through to SearchProfile as it is.
            GARDANIX.Web.DataLayer.VTApiRequestObject apiRequestObj = 
                new DataLayer.VTApiRequestObject() {
                    filter = new DataLayer.VTFilter()
                    {
                        products = new List<VTArrayRequestObj>()
                        {
                            new VTArrayRequestObj()
                            {
                                text = product
                            }
                        }
                    },
                    pagination = new DataLayer.VTPagination()
                    {
                        pageIndex = 1,
                        asc = false,
                        orderBy = "startTime",
                    }
                };

            // Asks for page 1 in descending startTime order and keeps the first header, so the
            // intended match is the profile with the latest start time for the product.
            var headerInfo = dbGARDANIXProfileManager.SearchProfile(
                apiRequestObj.filter.productList,
                apiRequestObj.filter.minStartTime,
                apiRequestObj.filter.maxStartTime,
                apiRequestObj.filter.minLastModified,
                apiRequestObj.filter.maxLastModified,
                apiRequestObj.filter.processWindowList,
                apiRequestObj.filter.ovenIDList,
                null,
                float.MinValue,
                float.MaxValue,
                apiRequestObj.pagination.pageIndex,
                apiRequestObj.filter.searchText,
                apiRequestObj.pagination.asc, 
                apiRequestObj.pagination.orderBy,
                Utility.RequestType.PROFILESTATISTIC, 
                !apiRequestObj.extraOption.shortResult).ProfileHeaderInfos.FirstOrDefault();

            // When nothing matches, the method returns null without loading a profile.
            if (headerInfo != null)
            {
                // A separate ProfileModel does the loading and prediction, so the error code,
                // message and CanRunVP read below come from that instance and not from this one,
                // and it is disposed when the block ends.
                using (ProfileModel model = new ProfileModel())
                {
                    MainProfileInterface mainProfile = new CMainProfileStructure();

                    model.GetMainProfile(headerInfo.profileID, ref mainProfile);

                    object autoData = null;

                    // Prediction runs only for profiles with prophetEnabled; otherwise autoData
                    // stays null and the pack is built with no prediction data.
                    if (mainProfile.prophetEnabled)
                    {
                        autoData = model.RunAutoPrediction(userName, ref mainProfile);
                    }

                    // If the helper model reports it cannot run, result stays null, even though a
                    // profile was found.
                    if (model.CanRunVP)
                    {
                        result = CreateReturnProfilePack(autoData, null, model.ErrorCode, model.ErrorMessage, model.IsOkToDisplay);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieve profile statistic information based on specify user and product/oven through MES WIP
        /// </summary>
        /// <param name="userName">specify user name</param>
        /// <param name="productName">specify product label name</param>
        /// <param name="ovenID">specify oven name</param>
        /// <param name="dateTime">specify minimum start time</param>
        /// <returns></returns>
        public object GetProfileStatistic(string userName, string productName, string ovenID,  DateTime dateTime)
        {
            object result = null;

            // Filters by both product and oven; the dateTime argument is passed below as the
            // minimum start time, not through this request object.
            VTApiRequestObject apiRequestObj = new DataLayer.VTApiRequestObject()
            {
                filter = new DataLayer.VTFilter()
                {
                    products = new List<VTArrayRequestObj>()
                    {
                        new VTArrayRequestObj()
                        {
                            text = productName
                        }
                    },
                    ovenIDs = new List<VTArrayRequestObj>()
                    {
                        new VTArrayRequestObj()
                        {
                            text = ovenID
                        }
                    }
                },
                pagination = new DataLayer.VTPagination()
                {
                    pageIndex = 1,
                    asc = true,
                    orderBy = "startTime"
                }
            };

            MainProfileInterface mainProfile = null;

            // Sorted ascending by startTime this time, so the first header is the earliest start
            // among profiles matching product and oven from dateTime on.
            var headerInfo = dbGARDANIXProfileManager.SearchProfile(
                apiRequestObj.filter.productList,
                dateTime,
                apiRequestObj.filter.maxStartTime,
                apiRequestObj.filter.minLastModified,
                apiRequestObj.filter.maxLastModified,
                apiRequestObj.filter.processWindowList,
                apiRequestObj.filter.ovenIDList,
                null,
                float.MinValue,
                float.MaxValue,
                apiRequestObj.pagination.pageIndex,
                apiRequestObj.filter.searchText,
                apiRequestObj.pagination.asc,
                apiRequestObj.pagination.orderBy,
                Utility.RequestType.PROFILESTATISTIC,
                !apiRequestObj.extraOption.shortResult).ProfileHeaderInfos.FirstOrDefault();

            if (headerInfo != null)
            {
                mainProfile = new CMainProfileStructure();

                // Unlike GetProcessWindow, this uses the methods inherited by this instance, so
                // the loading and prediction record their errors in this model's own ErrorCode and
                // ErrorMessage.
                GetMainProfile(headerInfo.profileID, ref mainProfile);

                object autoData = null;
                // Profiles with mvpEnable run CalculateMVP instead of the auto prediction; either
                // way the output becomes the pack's data.
                if (!mainProfile.mvpEnable)
                {
                    autoData = RunAutoPrediction(userName, ref mainProfile);
                }
                else
                {
                    autoData = CalculateMVP(userName, ref mainProfile);
                }

                // Any nonzero error code from loading or prediction leaves result null.
                if (ErrorCode == 0)
                {
                    result = CreateReturnProfilePack(autoData, null, ErrorCode, ErrorMessage, IsOkToDisplay);
                }
            }

            return result;
        }


        /// <summary>
        /// Get Recipe information from MES WIP
        /// </summary>
        /// <param name="ovenName"></param>
        /// <returns></returns>
        public Task<Recipe> GetRecipe(string ovenName)
        {
           // The task is returned without being awaited, so any failure from the REST call shows
           // up only where the caller awaits it.
           return gardanixMESRestAPI.GetRecipe(ovenName);
        }

        /// <summary>
        /// Releases the REST client before the inherited resources.
        /// </summary>
        public override void Dispose()
        {
            gardanixMESRestAPI.Dispose();
            base.Dispose();
        }
    }
}
