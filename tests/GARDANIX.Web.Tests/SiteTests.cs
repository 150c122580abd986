using System.IO;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteHost>
    {
    }

    [Collection("Site")]
    public class SiteTests
    {
        private readonly SiteHost site;

        public SiteTests(SiteHost site)
        {
            this.site = site;
        }

        [Fact]
        public void SiteStartsOnANewDatabaseAndLogsEachApiCall()
        {
            var response = site.Send("GET", "/api/nothing");
            Assert.Equal(404, response.Status);
            Assert.Contains("No type was found that matches the controller named 'nothing'", response.Body);
            Assert.True(File.Exists(Path.Combine(site.Root, "App_Data", "GardanixDB.sqlite")));
            Assert.Contains("/api/nothing", File.ReadAllText(Path.Combine(site.Root, "Log", "HttpResponse", "Anonymous.log")));
        }

        [Fact]
        public void InstallerPingAnswersWithoutSignIn()
        {
            var response = site.Send("POST", "/api/vtIntallationHelper/ping", "{}");
            Assert.Equal(200, response.Status);
            Assert.Equal("1", response.Body);
        }
    }
}
