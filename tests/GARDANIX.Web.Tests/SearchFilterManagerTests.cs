/*
 * These tests run save, rename, share, favourite and delete calls against the static
 * searchFilterManager held by BaseApiController, either directly or through
 * SearchFilterManagerModel. The Filter helper builds a PROFILE_SEARCH filter with fixed data. The
 * Filters helper turns the manager's full listing for a user into JSON, so assertions can read the
 * own, shared and favourite lists by their serialized names. Each test uses its own user names,
 * but the shared list mixes in other users' filters, so shared entries are picked out by name.
 */
using System.Linq;
using System.Threading.Tasks;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using GARDANIXDataStructure;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    /// <summary>
    /// Test classes in the same xUnit collection never run in parallel with each other, so these
    /// tests never touch the shared manager at the same time.
    /// </summary>
    [Collection("Database")]
    public class SearchFilterManagerTests
    {
        /// <summary>
        /// shareName stays null unless given. The tests pass a name to share a filter and an empty
        /// string to stop sharing it.
        /// </summary>
        private static VPSearchFilter Filter(string user, string name, string shareName = null)
        {
            return new VPSearchFilter { userName = user, filterName = name, FilterType = (int)FilterType.PROFILE_SEARCH, filterData = "{\"oven\":\"A\"}", shareName = shareName };
        }

        /// <summary>
        /// JObject.FromObject serializes the listing, so its lists are read under their JSON names
        /// ("filternolist", "shareFilterList", "favoriteFilterList").
        /// </summary>
        private static JObject Filters(string user)
        {
            return JObject.FromObject(BaseApiController.searchFilterManager.GetFullVPSearchFilter(user, FilterType.PROFILE_SEARCH));
        }

        [Fact]
        public async Task FilterIsSavedRenamedSharedAndDeleted()
        {
            // The steps depend on their order: the share call finds the filter by its new name
            // "Line A", so it only succeeds after the rename does.
            var manager = BaseApiController.searchFilterManager;
            Assert.True(await manager.SaveVPFilter(Filter("filter-owner", "Line 1")));
            Assert.True(await manager.ChangeVPSearchFilterName("filter-owner", FilterType.PROFILE_SEARCH, "Line 1", "Line A"));
            Assert.True(await manager.ChangeVPSearchFilterShareName(Filter("filter-owner", "Line A", "Shared line A")));

            var own = Filters("filter-owner");
            Assert.Equal("Line A", (string)own["filternolist"].Single()["filterName"]);
            // Seen by another user, the filter appears under its share name, is marked not
            // editable and names "filter-owner" as its owner. Single with a predicate tolerates
            // other shared filters in the list.
            var shared = Filters("someone-else")["shareFilterList"].Single(f => (string)f["filterName"] == "Shared line A");
            Assert.False((bool)shared["canEdit"]);
            Assert.Equal("filter-owner", (string)shared["ownerName"]);

            // Deleting needs only the user and the current filter name, and it leaves the owner's
            // own list empty.
            Assert.True(await manager.DeleteVPFilter(Filter("filter-owner", "Line A")));
            Assert.Empty(Filters("filter-owner")["filternolist"]);
        }

        [Fact]
        public async Task RenameAndShareRefuseMissingFiltersAndTakenNames()
        {
            var manager = BaseApiController.searchFilterManager;
            // "Oven 2" is saved already shared as "Shared oven 2", which sets up the share-name
            // clash checked last.
            await manager.SaveVPFilter(Filter("filter-user", "Oven 1"));
            await manager.SaveVPFilter(Filter("filter-user", "Oven 2", "Shared oven 2"));

            // The failures surface as GARDANIXException, with the error constant as its Message. A
            // rename from an unknown name gives FILTER_NOT_EXIST, and a rename onto an existing
            // name gives DUPLICATE_FILTER_NAME.
            var missing = await Assert.ThrowsAsync<GARDANIXException>(() => manager.ChangeVPSearchFilterName("filter-user", FilterType.PROFILE_SEARCH, "Oven 9", "Oven 10"));
            Assert.Equal(GARDANIXErrorManager.SearchFilterError.FILTER_NOT_EXIST, missing.Message);
            var taken = await Assert.ThrowsAsync<GARDANIXException>(() => manager.ChangeVPSearchFilterName("filter-user", FilterType.PROFILE_SEARCH, "Oven 1", "Oven 2"));
            Assert.Equal(GARDANIXErrorManager.SearchFilterError.DUPLICATE_FILTER_NAME, taken.Message);
            // Sharing "Oven 1" under the share name already used by "Oven 2" gives
            // DUPLICATE_SHARE_FILTER_NAME.
            var sharedName = await Assert.ThrowsAsync<GARDANIXException>(() => manager.ChangeVPSearchFilterShareName(Filter("filter-user", "Oven 1", "Shared oven 2")));
            Assert.Equal(GARDANIXErrorManager.SearchFilterError.DUPLICATE_SHARE_FILTER_NAME, sharedName.Message);
        }

        [Fact]
        public async Task FavouriteFilterMovesToTheFavouritesAndAnUnsharedFilterIsNoLongerShared()
        {
            // The model wraps the same static manager, so state written through it is visible
            // through Filters.
            var model = new SearchFilterManagerModel(BaseApiController.searchFilterManager);
            await model.SaveSearchFilter(Filter("favourite-user", "Oven 3", "Shared oven 3"));
            // The favourite request only carries the user, the name and IsFavorite. Afterwards the
            // filter leaves the plain list and is the only entry in the favourites list.
            var favourite = Filter("favourite-user", "Oven 3");
            favourite.IsFavorite = true;
            Assert.True(await model.ChangeSearchFilterFavorite(favourite));
            var filters = JObject.FromObject(model.GetSearchFilters("favourite-user", FilterType.PROFILE_SEARCH));
            Assert.Empty(filters["filternolist"]);
            Assert.Equal("Oven 3", (string)filters["favoriteFilterList"].Single()["filterName"]);

            Assert.True(await model.ChangeSearchFilterShareName(Filter("favourite-user", "Oven 3", ""))); // as deleteSharedSearchFilter does
            // The check reads through the manager directly, showing that the unsharing is stored
            // and not only reported by the model.
            Assert.DoesNotContain(Filters("favourite-user")["shareFilterList"], f => (string)f["filterName"] == "Shared oven 3");
        }
    }
}
