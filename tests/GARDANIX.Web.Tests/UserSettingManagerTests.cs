/*
 * Tests UserSettingManager against the login database. A user's setting starts empty, is saved, is
 * read back and is then deleted, after which a second manager reads it as empty again. After a
 * user is registered through GardanixRepository, the SaveUserSetting entry point maps to the three
 * seeded roles and appears in that user's entry point list, while SaveGlobalSetting does not.
 */
using System.Linq;
using System.Threading.Tasks;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Models;
using GARDANIX.Web.Models.Business;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class UserSettingManagerTests
    {
        [Fact]
        public async Task SettingIsSavedReadAndCleared()
        {
            using (var manager = new UserSettingManager(GardanixContext.GetLoginDBConnectionString()))
            {
                // A user with no stored setting gets an empty settingData string rather than null;
                // the check after the delete relies on this too.
                Assert.Equal("", manager.GetUserSetting("setting-user").settingData);
                Assert.True(await manager.SaveUserSetting(new UserSetting { userName = "setting-user", settingData = "{\"language\":\"en-US\"}" }));
                Assert.Equal("{\"language\":\"en-US\"}", manager.GetUserSetting("setting-user").settingData);
                Assert.True(await manager.DeleteUserSetting(new UserSetting { userName = "setting-user" }));
            }
            // A second manager shows that the delete still holds for a new instance.
            using (var manager = new UserSettingManager(GardanixContext.GetLoginDBConnectionString()))
            {
                Assert.Equal("", manager.GetUserSetting("setting-user").settingData);
            }
        }

        [Fact]
        public async Task EntryPointIsGrantedToTheSeededRoles()
        {
            using (var repo = new GardanixRepository())
            {
                // Registering with UserRole 1 gives entryuser a role that has SaveUserSetting but
                // not SaveGlobalSetting, as the checks below expect.
                await repo.RegisterUser(new RegistrationModel { UserName = "entryuser", Email = "entryuser@mail.example", Password = "entry-secret", UserRole = 1 });
            }
            using (var manager = new UserSettingManager(new GardanixContext()))
            {
                // Sorting makes the comparison independent of the order in which the roles come
                // back; an unknown entry point yields an empty list.
                Assert.Equal(new[] { "Admin", "ReadOnlyUser", "User" }, manager.GetRoleListWithEntryPoint("SaveUserSetting").OrderBy(r => r));
                Assert.Empty(manager.GetRoleListWithEntryPoint("NoSuchEntryPoint"));
                Assert.Contains("SaveUserSetting", manager.GetEntryPointList("entryuser"));
                Assert.DoesNotContain("SaveGlobalSetting", manager.GetEntryPointList("entryuser"));
            }
        }
    }
}
