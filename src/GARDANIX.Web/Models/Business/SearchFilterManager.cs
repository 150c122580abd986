/*
 * Stores and retrieves each user's saved search filters in the VPSearchFilters set of
 * GardanixContext. Every method opens its own context in a using block, reads or changes rows and
 * saves, so no context or tracked entity is shared between calls and no call order is required. A
 * filter is identified by user name, filter type and filter name, and the save, favorite, rename
 * and delete methods all look rows up by that triple. Sharing is marked by a non-empty share name,
 * which the share-name method keeps unique across all users. LastModified holds whole Unix
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading.Tasks;
using GARDANIXDataStructure;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.HelperClass;
using GARDANIX.Web.Models.DataClasses;
using GARDANIX.Web.ViewModels.DataLayer;

namespace GARDANIX.Web.Models.Business
{
    /// <summary>
    /// Holds no state between calls beyond the connection string property, so one instance can
    /// serve many requests.
    /// </summary>
    public class SearchFilterManager
    {
        public SearchFilterManager(string conn)
        {
            connectionString = conn;
        }

        public string connectionString { get; set; }

        /// <summary>
        /// Removes every filter the user owns, of all filter types, in a single SaveChangesAsync
        /// call. It returns true only when at least one row was deleted, so a user with no filters
        /// gets false.
        /// </summary>
        public async Task<bool> DeleteAllFilters(string userName)
        {
            bool retVal = false;
            try
            {
                using (var Db = new GardanixContext())
                {
                    // The ordering does not change which rows are removed.
                    var filterlist = Db.VPSearchFilters.Where(x => x.userName == userName).OrderByDescending(h => h.LastModified).ToList();
                    foreach (VPSearchFilter filter in filterlist)
                    {
                        Db.VPSearchFilters.Remove(filter);
                    }
                    retVal = await Db.SaveChangesAsync() > 0;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Returns every stored filter of every user. ToList loads the rows before the context is
        /// disposed.
        /// </summary>
        public List<VPSearchFilter> GetAllVPFilter()
        {
            try
            {
                using (var Db = new GardanixContext())
                {
                    return Db.VPSearchFilters.ToList();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// A null isFavorite returns both favorite and non-favorite filters. Otherwise only rows
        /// matching the flag are returned. Either way the newest LastModified comes first.
        /// </summary>
        public List<VPSearchFilter> GetAllVPFilter(string userName, bool? isFavorite)
        {
            try
            {
                using (var Db = new GardanixContext())
                {
                    if (isFavorite == null)
                    {
                        return Db.VPSearchFilters.Where(x => x.userName == userName).OrderByDescending(h => h.LastModified).ToList();
                    }
                    else
                    {
                        return Db.VPSearchFilters.Where(x => x.userName == userName && x.IsFavorite == isFavorite).OrderByDescending(h => h.LastModified).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds three lists for one filter type and returns them as an anonymous object whose
        /// property names are filternolist, favoriteFilterList and shareFilterList. Callers must
        /// read it by those names, for example through serialization or dynamic access.
        /// </summary>
        public object GetFullVPSearchFilter(string userName, FilterType filterType)
        {
            try
            {
                using (var Db = new GardanixContext())
                {
                    
                    // The user's non-favorite filters, sorted by name. The caller owns these rows,
                    // so CanEdit is true and OwnerFilterName is empty. A row whose IsFavorite is
                    // null matches neither this query nor the favorites query.
                    var filternolist = Db.VPSearchFilters.Where(searchFilter => searchFilter.userName ==
                        userName && searchFilter.FilterType == (int) filterType
                        && searchFilter.IsFavorite == false)
                        .OrderBy(searchFilter => searchFilter.filterName).Select(
                            searchFilter => new DisplaySearchFilter
                            {
                                FilterData = searchFilter.filterData,
                                FilterName = searchFilter.filterName,
                                OwnerName = userName,
                                OwnerFilterName = "",
                                CanEdit = true,
                                FilterType = searchFilter.FilterType
                            }).ToList();

                    var favoriteFilterList = Db.VPSearchFilters.Where(searchFilter => searchFilter.userName ==
                        userName && searchFilter.FilterType == (int)filterType
                        && searchFilter.IsFavorite == true)
                        .OrderBy(searchFilter => searchFilter.filterName).Select(
                            searchFilter => new DisplaySearchFilter
                            {
                                FilterData = searchFilter.filterData,
                                FilterName = searchFilter.filterName,
                                OwnerName = userName,
                                OwnerFilterName = "",
                                CanEdit = true,
                                FilterType = searchFilter.FilterType
                            }).ToList();

                    // Shared filters from all users, the caller's included, sorted by share name.
                    // The share name is shown as FilterName and the owner's own name moves to
                    // OwnerFilterName. CanEdit is true only for rows the caller owns. A filter the
                    // caller has shared therefore appears both here and in one of the two lists
                    // above.
                    var shareFilterList = Db.VPSearchFilters.Where(searchFilter => !string.IsNullOrEmpty(searchFilter.shareName)
                        && searchFilter.FilterType == (int)filterType
                        )
                        .OrderBy(searchFilter => searchFilter.shareName).Select(
                            searchFilter => new DisplaySearchFilter
                            {
                                FilterData = searchFilter.filterData,
                                FilterName = searchFilter.shareName,
                                OwnerName = searchFilter.userName,
                                OwnerFilterName = searchFilter.filterName, 
                                CanEdit = userName==searchFilter.userName,
                                FilterType = searchFilter.FilterType
                            }).ToList(); 
                    return new {filternolist, favoriteFilterList, shareFilterList};
                }
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// Upserts by user, type and name. For an existing row only filterData and LastModified
        /// change, so the IsFavorite and shareName passed in are ignored. A new row gets a fresh
        /// Guid and is inserted as given. The method returns true when SaveChangesAsync reports
        /// affected rows.
        /// </summary>
        public async Task<bool> SaveVPFilter(VPSearchFilter vpSearchFilter)
        {
            try
            {
                // A null filterData is stored as an empty string, and a null IsFavorite is stored
                // as false, so a new row always matches one of the two own-filter lists.
                if (vpSearchFilter.filterData == null)
                {
                    vpSearchFilter.filterData = "";
                }
                if (vpSearchFilter.IsFavorite == null)
                {
                    vpSearchFilter.IsFavorite = false;
                }
                using (var Db = new GardanixContext())
                {
                    var existingFilter = Db.VPSearchFilters.FirstOrDefault(x =>x.userName == vpSearchFilter.userName && x.FilterType== vpSearchFilter.FilterType && x.filterName == vpSearchFilter.filterName );
                    if (existingFilter!=null)
                    {
                        existingFilter.filterData = vpSearchFilter.filterData;
                        // Whole seconds since 1970-01-01. A time one day after the epoch gives
                        // 86400, and the cast drops fractions of a second.
                        existingFilter.LastModified = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
                    }
                    else
                    {
                        vpSearchFilter.Id = Guid.NewGuid();
                        vpSearchFilter.LastModified = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
                        Db.VPSearchFilters.Add(vpSearchFilter);
                    }

                    return await Db.SaveChangesAsync() > 0;   
                }
            }
            catch (Exception ex)
            {
                
                throw ex ;
            }
            
        }

        /// <summary>
        /// Uses the same lookup as SaveVPFilter but updates only IsFavorite and LastModified. If no
        /// filter matches, the passed object is inserted as a new filter, so setting the favorite
        /// flag on a missing name creates that filter.
        /// </summary>
        public async Task<bool> ChangeVPFilterFavorite(VPSearchFilter vpSearchFilter)
        {
            try
            {
                if (vpSearchFilter.filterData == null)
                {
                    vpSearchFilter.filterData = "";
                }
                // A missing flag means not favorite, so the row is moved to, or kept in, the
                // non-favorite list.
                if (vpSearchFilter.IsFavorite == null)
                {
                    vpSearchFilter.IsFavorite = false;
                }
                using (var Db = new GardanixContext())
                {
                    var existingFilter = Db.VPSearchFilters.FirstOrDefault(x => x.userName == vpSearchFilter.userName && x.FilterType == vpSearchFilter.FilterType && x.filterName == vpSearchFilter.filterName);
                    if (existingFilter != null)
                    {
                        existingFilter.IsFavorite = vpSearchFilter.IsFavorite;
                        existingFilter.LastModified = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
                    }
                    else
                    {
                        vpSearchFilter.Id = Guid.NewGuid();
                        vpSearchFilter.LastModified = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
                        Db.VPSearchFilters.Add(vpSearchFilter);
                    }
                    return await Db.SaveChangesAsync() > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Renames one of the user's filters within its type. An unchanged name returns true
        /// without touching the database. Both lookups run before the checks. A missing source
        /// throws FILTER_NOT_EXIST, and a name already taken for the same user and type throws
        /// DUPLICATE_FILTER_NAME.
        /// </summary>
        public async Task<bool> ChangeVPSearchFilterName(string userName, FilterType filterType, string filterName, string newFilterName)
        {
            if (filterName == newFilterName)
            {
                return true; 
            }
            try
            {
                using (var Db = new GardanixContext())
                {
                    var filter = Db.VPSearchFilters.FirstOrDefault(x => x.userName == userName && x.FilterType == (int) filterType && x.filterName == filterName);
                    var filterWithNewName =
                        Db.VPSearchFilters.FirstOrDefault(
                            x =>
                                x.userName == userName && x.FilterType == (int) filterType &&
                                x.filterName == newFilterName);
                    if (filter == null)
                    {
                        throw new GARDANIXException(new Exception(GARDANIXErrorManager.SearchFilterError.FILTER_NOT_EXIST));
                    }
                    if (filterWithNewName != null)
                    {
                        throw new GARDANIXException(new Exception(GARDANIXErrorManager.SearchFilterError.DUPLICATE_FILTER_NAME));
                    }
                    // shareName is left as is, so a shared filter keeps its share name and shows
                    // the new name as OwnerFilterName. The method returns true even if nothing was
                    // saved.
                    filter.filterName = newFilterName;
                    await Db.SaveChangesAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets or clears the share name of the filter found by user, type and name. The uniqueness
        /// check looks at all users and all filter types.
        /// </summary>
        public async Task<bool> ChangeVPSearchFilterShareName(VPSearchFilter searchFilter)
        {
            try
            {
                using (var db = new GardanixContext())
                {
                    var filter = db.VPSearchFilters.FirstOrDefault(x => x.userName == searchFilter.userName && x.FilterType == searchFilter.FilterType && x.filterName == searchFilter.filterName);
                    VPSearchFilter filterWithShareName = null;
                    if (!string.IsNullOrEmpty(searchFilter.shareName))
                    {
                        filterWithShareName =
                            db.VPSearchFilters.FirstOrDefault(
                                x => x.shareName == searchFilter.shareName);
                    }
                    if (filter == null)
                    {
                        throw new GARDANIXException(new Exception(GARDANIXErrorManager.SearchFilterError.FILTER_NOT_EXIST));
                    }
                    if (filterWithShareName != null)
                    {
                        // Re-sending the share name a filter already holds returns true without
                        // saving. For example, if user A's filter "x" is shared as "S", sending
                        // "S" again for "x" succeeds. If any other filter holds "S",
                        // DUPLICATE_SHARE_FILTER_NAME is thrown. FilterType is not part of this
                        // comparison.
                        if (searchFilter.userName == filterWithShareName.userName && searchFilter.filterName == filterWithShareName.filterName && searchFilter.shareName == filterWithShareName.shareName)
                        {
                            //no need to change
                            return true;
                        }
                        throw new GARDANIXException(new Exception(GARDANIXErrorManager.SearchFilterError.DUPLICATE_SHARE_FILTER_NAME));
                    }
                    filter.shareName = searchFilter.shareName;
                    await db.SaveChangesAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the filter that matches user, type and name. It returns false when there is no
        /// match or when nothing was saved, and true only when a row was removed.
        /// </summary>
        public async Task<bool> DeleteVPFilter(VPSearchFilter vpSearchFilter)
        {
            try
            {
                using (GardanixContext Db = new GardanixContext())
                {
                    bool retVal = false;

                    var filterToDelete = Db.VPSearchFilters.FirstOrDefault(
                        x =>
                            x.userName == vpSearchFilter.userName && x.FilterType == vpSearchFilter.FilterType &&
                            x.filterName == vpSearchFilter.filterName);
                    if (filterToDelete != null)
                    {
                        Db.VPSearchFilters.Remove(filterToDelete);
                        retVal = await Db.SaveChangesAsync() > 0;
                    }
                    return retVal;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

    }
}
