/*
 * Web API actions that let the signed-in user list, save, rename, share, unshare, favorite and
 * delete named search filters of a given filter type. Every action follows one path: clear
 * isNeedKICHUBDatabase, and return early if PrepareBeforeCallWebApi fails. It then optionally
 * traces the call, reads fields from the JSON body, calls the ISearchFilterManager and answers
 * with the user's refreshed filter list. The user name passed to the manager always comes from
 * User.Identity.Name, never from the request body.
 */
using System;
using System.Data.Entity.Validation;
using System.Web.Http;
using GARDANIX.Web.Models.DataClasses;
using GARDANIXDataStructure;
using System.Threading.Tasks;
using GARDANIX.Web.Models.Business;
using GARDANIXFileIO.Log;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Ocp.Authorization.RememberMe;

namespace GARDANIX.Web.Controllers.Taltatia
{
    [RoutePrefix("api/SearchFilters")]
    [Authorize]
    public class SearchFiltersController : BaseApiController
    {
        /// <summary>
        /// Set once per controller instance in the constructor; every action calls through this
        /// interface.
        /// </summary>
        private ISearchFilterManager searchFilterManagerModel;
        
        public SearchFiltersController()
        {
            // Wraps the inherited searchFilterManager, which is read here after the base
            // constructor has run.
            searchFilterManagerModel = new SearchFilterManagerModel(searchFilterManager);
        }

        [HttpPost]
        [DeflateCompression]
        [Route("getSearchFilters")]
        [AccessPermission("GetVPSearchFilters")]
        public IHttpActionResult GetSearchFilters(JObject obj)
        {
            // Set before PrepareBeforeCallWebApi so the preparation sees it; each action repeats
            // this order.
            isNeedKICHUBDatabase = false;
            // On failure the action returns at once through CreateActionResult, and no body field
            // is read.
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: getVPSearchFilters", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            
            try
            {
                // filterType arrives as a string holding an integer, so Int32.Parse throws on
                // anything else. The cast to FilterType accepts any integer, so "2" becomes
                // (FilterType)2. A missing key makes ToString on null throw, and either error
                // lands in the general catch.
                var filterType = (FilterType) Int32.Parse(obj["filterType"].ToString());
                returnObject = new
                {
                    filters = searchFilterManagerModel.GetSearchFilters(User.Identity.Name, filterType)
                };
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                // Non-GARDANIX errors are reported together with this action's method info.
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Renames the caller's filter from filterName to newFilterName. The change is awaited
        /// before the list is read back, so the returned filters already carry the new name.
        /// </summary>
        [HttpPost]
        [Route("changeSearchFilterName")]
        [AccessPermission("ChangeVPSearchFilterName")]
        [AccessPermission("ChangeSearchFilterName")]
        public async Task<IHttpActionResult> changeSearchFilterName(JObject obj)
        {
            isNeedKICHUBDatabase = false;
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: changeSearchFilterName", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try
            {
                var userName = User.Identity.Name;
                var filterName = obj["filterName"].ToString();
                var newName = obj["newFilterName"].ToString();
                var filterType = (FilterType) Int32.Parse(obj["filterType"].ToString());

                await searchFilterManagerModel.ChangeSearchFilterName(userName, filterType, filterName, newName);
                // newFilterName echoes the requested name alongside the refreshed list.
                returnObject = new
                {
                    filters = searchFilterManagerModel.GetSearchFilters(User.Identity.Name, filterType),
                    newFilterName = newName,
                    result = OK_TEXT
                };
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }
        
        /// <summary>
        /// Sets the share name of the caller's filter identified by ownerFilterName; the response
        /// echoes shareName as newFilterName.
        /// </summary>
        [HttpPost]
        [Route("changeSearchFilterShareName")]
        [AccessPermission("ChangeVPSearchFilterShareName")]
        [AccessPermission("ChangeSearchFilterShareName")]
        public async Task<IHttpActionResult> ChangeSearchFilterShareName(JObject obj)
        {
            isNeedKICHUBDatabase = false;
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: ChangeSearchFilterShareName", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try
            {
                var searchFilter = new VPSearchFilter
                {
                    userName = User.Identity.Name,
                    filterName = obj["ownerFilterName"].ToString(),
                    shareName = obj["shareName"].ToString(),
                    FilterType = Int32.Parse(obj["filterType"].ToString())
                };

                await searchFilterManagerModel.ChangeSearchFilterShareName(searchFilter);
                returnObject = new
                {
                    filters = searchFilterManagerModel.GetSearchFilters(User.Identity.Name, (FilterType) searchFilter.FilterType.Value),
                    newFilterName = searchFilter.shareName,
                    result = OK_TEXT
                };
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Stores a new filter for the caller. filterData is the string form of the body field, so
        /// a JSON object there is saved as its serialized text.
        /// </summary>
        [HttpPost]
        [Route("saveSearchFilter")]
        [AccessPermission("SaveVPSearchFilter")]
        [AccessPermission("SaveSearchFilter")]
        public async Task<IHttpActionResult> SaveSearchFilter(JObject obj)
        {
            isNeedKICHUBDatabase = false;
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: SaveSearchFilter", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try
            {
                var searchFilter = new VPSearchFilter();
                searchFilter.filterName = obj["filterName"].ToString();
                searchFilter.filterData = obj["filterData"].ToString();
                searchFilter.FilterType = Int32.Parse(obj["filterType"].ToString());
                searchFilter.userName = User.Identity.Name;

                await searchFilterManagerModel.SaveSearchFilter(searchFilter);
                returnObject = new
                {
                    filters = searchFilterManagerModel.GetSearchFilters(User.Identity.Name, (FilterType) searchFilter.FilterType.Value),
                    result = OK_TEXT
                };
                
            }
            catch (Exception ex)
            {
                // This action has no separate GARDANIXException branch, so every error goes
                // through CreateError with the method info.
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            return CreateActionResult();
        }


        /// <summary>
        /// Sets the favorite flag on one of the caller's filters, then returns the refreshed list.
        /// </summary>
        [HttpPost]
        [Route("changeSearchFilterFavorite")]
        [AccessPermission("ChangeVPSearchFilterFavorite")]
        [AccessPermission("ChangeSearchFilterFavorite")]
        public async Task<IHttpActionResult> ChangeSearchFilterFavorite(JObject obj)
        {
            isNeedKICHUBDatabase = false;
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: ChangeSearchFilterFavorite", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try
            {
                var searchFilter = new VPSearchFilter();
                searchFilter.filterName = obj["filterName"].ToString();
                // The explicit JToken conversion to bool? yields null for a JSON null or a missing
                // key instead of throwing, so the flag can reach the manager as null.
                searchFilter.IsFavorite = (bool?) obj["isFavorite"];
                searchFilter.userName = User.Identity.Name;
                searchFilter.FilterType = Int32.Parse(obj["filterType"].ToString());

                await searchFilterManagerModel.ChangeSearchFilterFavorite(searchFilter);
                returnObject = new
                {
                    filters = searchFilterManagerModel.GetSearchFilters(User.Identity.Name, (FilterType) searchFilter.FilterType.Value),
                    result = OK_TEXT
                };

            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            return CreateActionResult();
        }

        /// <summary>
        /// Deletes the caller's filter named filterName of the given type, then returns the
        /// remaining filters.
        /// </summary>
        [HttpPost]
        [Route("deleteSearchFilter")]
        [AccessPermission("DeleteVPSearchFilter")]
        [AccessPermission("DeleteSearchFilter")]
        public async Task<IHttpActionResult> DeleteSearchFilter(JObject obj)
        {
            isNeedKICHUBDatabase = false;
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: deleteSearchFilter", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try
            {
                var searchFilter = new VPSearchFilter();
                searchFilter.filterName = obj["filterName"].ToString();
                searchFilter.userName = User.Identity.Name;
                searchFilter.FilterType = Int32.Parse(obj["filterType"].ToString());

                await searchFilterManagerModel.DeleteSearchFilter(searchFilter);
                returnObject = new
                    {
                        filters = searchFilterManagerModel.GetSearchFilters(User.Identity.Name,(FilterType) searchFilter.FilterType.Value),
                        result = OK_TEXT
                    };
                
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }

            return CreateActionResult();
        }


        /// <summary>
        /// Removes sharing without deleting the filter. It calls the same
        /// ChangeSearchFilterShareName as the share action with shareName set to an empty string,
        /// so the response's newFilterName is that empty string.
        /// </summary>
        [HttpPost]
        [Route("deleteSharedSearchFilter")]
        [AccessPermission("DeleteSharedVPSearchFilter")]
        [AccessPermission("DeleteSharedSearchFilter")]
        public async Task<IHttpActionResult> DeleteSharedSearchFilter(JObject obj)
        {
            isNeedKICHUBDatabase = false;
            if (!PrepareBeforeCallWebApi())
            {
                return CreateActionResult();
            }
            if (IS_GET_LOG)
            {
                LogFile.WriteLog("HTTP Post: DeleteSharedSearchFilter", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            }
            try
            {
                var searchFilter = new VPSearchFilter
                {
                    userName = User.Identity.Name,
                    filterName = obj["ownerFilterName"].ToString(),
                    shareName = "",
                    FilterType = Int32.Parse(obj["filterType"].ToString())
                };

                await searchFilterManagerModel.ChangeSearchFilterShareName(searchFilter);
                returnObject = new
                {
                    filters = searchFilterManagerModel.GetSearchFilters(User.Identity.Name, (FilterType) searchFilter.FilterType.Value),
                    newFilterName = searchFilter.shareName,
                    result = OK_TEXT
                };
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError(kex);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }
    }
}
