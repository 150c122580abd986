/*
 * Carries out ISearchFilterManager by passing every call for the user's saved VP search filters
 * (list, rename, share, delete, favorite, save) straight to a SearchFilterManager. The manager is
 * either made here or handed in, which allows another instance to be used.
 */
using GARDANIX.Web.Models.DataClasses;
using System.Threading.Tasks;

namespace GARDANIX.Web.Models.Business
{
    public class SearchFilterManagerModel : ISearchFilterManager
    {
        private SearchFilterManager _searchFilterManager;

        public SearchFilterManagerModel()
        {
            // Builds the manager with a null argument; the second constructor takes an existing
            // manager instead.
            _searchFilterManager = new SearchFilterManager(null);
        }

        public SearchFilterManagerModel(SearchFilterManager searchFilterManager)
        {
            _searchFilterManager = searchFilterManager;
        }

        /// <summary>
        /// Returns the manager's result unchanged, typed as object, for the given user and filter
        /// type.
        /// </summary>
        public object GetSearchFilters(string userName, FilterType type)
        {
            return _searchFilterManager.GetFullVPSearchFilter(userName, type);
        }
        /// <summary>
        /// Each async method only awaits the matching manager call and returns its bool, so
        /// failures and results pass through unchanged.
        /// </summary>
        public async Task<bool> ChangeSearchFilterName(string userName, FilterType filterType, string filterName, string newName)
        {
            return await _searchFilterManager.ChangeVPSearchFilterName(userName, filterType, filterName, newName);
        }
        public async Task<bool> ChangeSearchFilterShareName(VPSearchFilter dataFilter)
        {
            return await _searchFilterManager.ChangeVPSearchFilterShareName(dataFilter);
        }
        public async Task<bool> DeleteSearchFilter(VPSearchFilter dataFilter)
        {
            return await _searchFilterManager.DeleteVPFilter(dataFilter);
        }
        public async Task<bool> ChangeSearchFilterFavorite(VPSearchFilter dataFilter)
        {
            return await _searchFilterManager.ChangeVPFilterFavorite(dataFilter);
        }
        public async Task<bool> SaveSearchFilter(VPSearchFilter dataFilter)
        {
            return await _searchFilterManager.SaveVPFilter(dataFilter);
        }
    }
}
