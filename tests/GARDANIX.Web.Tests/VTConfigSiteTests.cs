/*
 * Sends HTTP requests to the hosted site through the shared SiteHost to check several API
 * endpoints. The default language endpoint answers without sign-in, and its language comes from
 * the settings files. The single dashboard setting needs an admin token to be set but can be read
 * without one, and several signed-in actions refuse requests that carry no token.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    /// <summary>
    /// Tests in the "Site" collection share one SiteHost, which xUnit passes to the constructor.
    /// </summary>
    [Collection("Site")]
    public class VTConfigSiteTests
    {
        private readonly SiteHost site;

        public VTConfigSiteTests(SiteHost site)
        {
            this.site = site;
        }

        [Fact]
        public void SystemDefaultLanguageComesFromTheSettingsFiles()
        {
            var response = site.Send("POST", "/api/vtconfigs/getSystemDefaultLanguage", "{}");
            Assert.Equal(200, response.Status);
            Assert.Equal("{\"settingData\":{\"localization\":\"en-US\",\"listLanguage\":[\"en-US\"]}}", response.Body);
        }

        [Fact]
        public void SingleDashboardSettingIsSetAndReadBack()
        {
            var admin = site.SignIn();
            // Without the admin token the set call is refused with 401, so the later read shows
            // oven-2 and not "anyone".
            Assert.Equal(401, site.Send("POST", "/api/vtconfigs/setSingleDashboardSetting", "{\"globalSettingData\":{\"singleDashboard\":\"anyone\"}}").Status);
            var set = site.Send("POST", "/api/vtconfigs/setSingleDashboardSetting", "{\"globalSettingData\":{\"singleDashboard\":\"oven-2\"}}", admin);
            Assert.Equal(200, set.Status);
            var get = site.Send("POST", "/api/vtconfigs/getSingleDashboardSetting", "{}");
            Assert.Equal("oven-2", (string)JObject.Parse(get.Body)["globalSettingData"]["singleDashboard"]);

            // A body without globalSettingData gets a 400 whose text contains UNKNOWN_ERROR.
            var missing = site.Send("POST", "/api/vtconfigs/setSingleDashboardSetting", "{}", admin);
            Assert.Equal(400, missing.Status);
            Assert.Contains("UNKNOWN_ERROR", missing.Body);
        }

        [Fact]
        public void SignedInActionsNeedAToken()
        {
            Assert.Equal(401, site.Send("POST", "/api/vtconfigs/getGlobalSetting", "{}").Status);
            Assert.Equal(401, site.Send("POST", "/api/General/UploadPdfFile", "{}").Status);
            // deleteRun is checked by its response text rather than its status; a fresh GUID names
            // no existing run.
            Assert.Contains("Authorization has been denied", site.Send("POST", "/api/vtVirtualProfiles/deleteRun", "{\"runID\":\"" + System.Guid.NewGuid() + "\"}").Body);
        }
    }
}
