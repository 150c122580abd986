/*
 * SiteCollection binds the "Site" collection to one SiteHost fixture, which xUnit creates once,
 * passes to each test class of that collection, and disposes afterwards. The tests here check site
 * start-up, request logging, the installer helper's password gate and an MES recipe reply.
 */
using System.IO;
using GARDANIXFileIO.Helper;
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
            // The Ping reply is compressed, so it is read with SiteDataTests.Inflate.
            var response = site.Send("POST", "/api/DashBoard/Ping", "{}");
            Assert.Equal(200, response.Status);
            Assert.Equal("\"Ok\"", SiteDataTests.Inflate(response));
            Assert.True(File.Exists(Path.Combine(site.Root, "App_Data", "GardanixDB.sqlite")));
            Assert.Contains("/api/DashBoard/Ping", File.ReadAllText(Path.Combine(site.Root, "Log", "HttpResponse", "Anonymous.log")));
        }

        [Fact]
        public void InstallerPingAnswersWithoutSignIn()
        {
            var response = site.Send("POST", "/api/vtIntallationHelper/ping", "{}");
            Assert.Equal(200, response.Status);
            Assert.Equal("1", response.Body);
        }

        private string InstallerRequest(string password)
        {
            // The password file is rewritten before each request, because a wrong password leaves
            // it deleted.
            File.WriteAllText(Path.Combine(site.Root, "App_Data", "installationPassword.inp"), "[Intallation]\npassword=install-secret\n");
            var cipher = Path.GetTempFileName();
            // The given password is encrypted into a temporary file, and its trimmed text is sent
            // as localPassword.
            StringCipher.EncryptAndWriteTextToFile(password, cipher, "<decryption-key>");
            return "{\"localPassword\":\"" + File.ReadAllText(cipher).Trim() + "\"}";
        }

        [Fact]
        public void InstallerActionsAnswerOnlyWithThePasswordFileAndReportTheRealDatabase()
        {
            // A wrong password answers "Wrong password" and removes the password file.
            Assert.Equal("\"Wrong password\"", site.Send("POST", "/api/vtIntallationHelper/checkNeedToUpgradeDB", InstallerRequest("guess")).Body);
            Assert.False(File.Exists(Path.Combine(site.Root, "App_Data", "installationPassword.inp")));

            // With the right password, the site reports that no upgrade is needed, lists its
            // database as GardanixDB at version 0034, and answers "Ok" to creating the O2
            // database.
            Assert.Equal("\"0\"", site.Send("POST", "/api/vtIntallationHelper/checkNeedToUpgradeDB", InstallerRequest("install-secret")).Body);
            var databases = site.Send("POST", "/api/vtIntallationHelper/getAllDatabaseName", InstallerRequest("install-secret")).Body;
            Assert.StartsWith("\"Version: 0034 (", databases);
            Assert.Contains("Database: GardanixDB|", databases);
            var created = site.Send("POST", "/api/vtIntallationHelper/createO2Database", InstallerRequest("install-secret"));
            Assert.Equal(200, created.Status);
            Assert.Equal("\"Ok\"", created.Body);
        }

        [Fact]
        public void MesRecipeOfAnUnknownOvenAnswersInTheMesEnvelope()
        {
            // Even for an unknown oven the recipe call answers 200, with the MES envelope's
            // message name and timestamp.
            var response = site.Send("GET", "/api/Recipe?ovenID=Nowhere");
            Assert.Equal(200, response.Status);
            var envelope = Newtonsoft.Json.Linq.JObject.Parse(response.Body)["msgEnvelope"];
            Assert.Equal("CALRELOR.ReflowInspection.SendRecipe", (string)envelope["msgName"]);
            Assert.Matches(@"^\d{17}[+-]\d\d:?\d\d$", (string)envelope["dateTime"]);
        }
    }
}
