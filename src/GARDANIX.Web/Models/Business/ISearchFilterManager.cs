/*
 * Contract for a user's saved search filters of each FilterType. Reading returns an untyped
 * object. Saving, deleting, renaming, marking as favorite and changing the share name are
 * asynchronous and report the result as a bool.
 */
using GARDANIX.Web.Models.DataClasses;
using System.Threading.Tasks;

namespace GARDANIX.Web.Models.Business
{
    interface ISearchFilterManager
    {
        object GetSearchFilters(string userName, FilterType type);

        Task<bool> SaveSearchFilter(VPSearchFilter dataFilter);

        Task<bool> DeleteSearchFilter(VPSearchFilter dataFilter);

        Task<bool> ChangeSearchFilterName(string userName, FilterType filterType, string filterName, string newName);

        Task<bool> ChangeSearchFilterFavorite(VPSearchFilter dataFilter);

        Task<bool> ChangeSearchFilterShareName(VPSearchFilter dataFilter);
    }
}
