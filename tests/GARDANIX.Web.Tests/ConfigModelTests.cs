/*
 * Tests ConfigModel against the shared database. It covers a user's task note through save, read
 * and delete, and a user setting returned with the system language list. It also checks global
 * settings that must survive a restart simulated by StartAgain. The last test deletes the settings
 * file and restarts once more, so later tests see the defaults.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class ConfigModelTests
    {
        [Fact]
        public async Task TaskNoteIsSavedReadAndCleared()
        {
            using (var model = new ConfigModel(GardanixContext.GetLoginDBConnectionString()))
            {
                // Deleting a note that was never saved returns false.
                Assert.False(await model.DeleteUserTaskNote(new UserSetting { userName = "note-user" }));
                await model.SaveUserTaskNote(new UserSetting { userName = "note-user", taskNoteData = "check zone 3" });
                Assert.Equal("check zone 3", model.GetUserSetting("note-user").taskNoteData);
                Assert.True(await model.DeleteUserTaskNote(new UserSetting { userName = "note-user" }));
            }
            using (var model = new ConfigModel(GardanixContext.GetLoginDBConnectionString()))
            {
                // Once the note is cleared, a new model reads an empty string, not null.
                Assert.Equal("", model.GetUserSetting("note-user").taskNoteData);
            }
        }

        [Fact]
        public async Task UserSettingComesBackWithTheSystemLanguages()
        {
            // listLanguage comes from the global settings, so they must be loaded first; only
            // en-US is expected.
            WebApiApplication.LoadGlobalSettings();
            using (var model = new ConfigModel(GardanixContext.GetLoginDBConnectionString()))
            {
                await model.SaveUserSetting(new UserSetting { userName = "language-user", settingData = "{\"system\":{\"language\":\"de-DE\"}}" });
                var setting = JObject.Parse(model.GetUserSettingData("language-user"));
                Assert.Equal("de-DE", (string)setting["system"]["language"]);
                Assert.Equal(new[] { "en-US" }, setting["system"]["listLanguage"].ToObject<string[]>());
            }
        }

        [Fact]
        public void GlobalSettingIsSavedAndTheLoginTimeoutReachesTheClientsAtTheNextStart()
        {
            using (var model = new ConfigModel(GardanixContext.GetLoginDBConnectionString()))
            {
                model.SetUsingLDO(0);
                // The third argument sets ConveyorSpeed, which reads back as 2 after the restart.
                model.SetMeasureUnits(1, 0, 2, 1);
                model.ApplyMeasureUnits();
                // A timeout of 1 is refused and a timeout of 30 is accepted.
                Assert.False(model.CheckAndSetLoginTimeoutConfig(1));
                Assert.True(model.CheckAndSetLoginTimeoutConfig(30));
            }
            // The values are checked only after StartAgain and in a new model, so they must come
            // from storage.
            StartAgain();
            using (var model = new ConfigModel(GardanixContext.GetLoginDBConnectionString()))
            {
                Assert.Equal(0, model.GetUsingLDO());
                Assert.Equal(2, MyStatic.GlobalMeasureUnits.ConveyorSpeed);
                Assert.Equal(30, model.GetLoginTimeoutConfigFromSystem());
            }
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "KICHUB.setting"));
            StartAgain();
        }

        /// <summary>What a start after restartAndCleanServer does with the settings: load them, then seed the clients.</summary>
        private static void StartAgain()
        {
            WebApiApplication.LoadGlobalSettings();
            using (var context = new GardanixContext())
            {
                // Initialize(true) makes Entity Framework run the initializer again, even though
                // it already ran in this AppDomain.
                context.Database.Initialize(true);
            }
        }
    }
}
