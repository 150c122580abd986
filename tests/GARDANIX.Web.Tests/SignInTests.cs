using System;
using System.IO;
using System.Web.Http;
using GARDANIX.Web.Controllers.Taltatia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    /// <summary>An action behind the site's own permission check, as the site's controllers carry it.</summary>
    public class SignInProbeController : BaseApiController
    {
        [AccessPermission("GetUserSetting")]
        [HttpGet, Route("api/signInProbe")]
        public IHttpActionResult Get()
        {
            PrepareBeforeCallWebApi();
            return responseObject;
        }
    }

    [Collection("Site")]
    public class SignInTests
    {
        private const string Form = "Content-Type: application/x-www-form-urlencoded";
        private readonly SiteHost site;

        public SignInTests(SiteHost site)
        {
            this.site = site;
        }

        private SiteHost.Response Token(string body, string client = "client_id=webApp")
        {
            return site.Send("POST", "/token", body + "&" + client, Form);
        }

        private SiteHost.Response SignIn(string password, string client = "client_id=webApp")
        {
            return Token("grant_type=password&username=admin&password=" + Uri.EscapeDataString(password), client);
        }

        [Fact]
        public void PasswordGrantIssuesTokensOnlyForTheRightPassword()
        {
            var response = SignIn("<default-admin-password>");
            Assert.Equal(200, response.Status);
            var tokens = JObject.Parse(response.Body);
            Assert.Equal("bearer", (string)tokens["token_type"]);
            Assert.NotEmpty((string)tokens["access_token"]);
            Assert.NotEmpty((string)tokens["refresh_token"]);

            var wrong = SignIn("not the password");
            Assert.Equal(400, wrong.Status);
            Assert.Equal("invalid_grant", (string)JObject.Parse(wrong.Body)["error"]);
        }

        [Fact]
        public void ClientMustBeRegisteredAndAConfidentialOneMustSendItsSecret()
        {
            var unknown = SignIn("<default-admin-password>", "client_id=nobody");
            Assert.Equal(400, unknown.Status);
            Assert.Equal("invalid_clientId", (string)JObject.Parse(unknown.Body)["error"]);

            Assert.Equal(400, SignIn("<default-admin-password>", "client_id=iOSApp&client_secret=wrong").Status);
            Assert.Equal(200, SignIn("<default-admin-password>", "client_id=iOSApp&client_secret=" + Uri.EscapeDataString("<ios-app-client-secret>")).Status);
        }

        [Fact]
        public void RefreshGrantReplacesTheRefreshToken()
        {
            var refreshToken = (string)JObject.Parse(SignIn("<default-admin-password>").Body)["refresh_token"];

            var response = Token("grant_type=refresh_token&refresh_token=" + refreshToken);
            Assert.Equal(200, response.Status);
            var tokens = JObject.Parse(response.Body);
            Assert.NotEmpty((string)tokens["access_token"]);
            Assert.NotEqual(refreshToken, (string)tokens["refresh_token"]);

            var reused = Token("grant_type=refresh_token&refresh_token=" + refreshToken);
            Assert.Equal(400, reused.Status);
            Assert.Equal("invalid_grant", (string)JObject.Parse(reused.Body)["error"]);
        }

        [Fact]
        public void BearerRequestIsTheSignedInUserAndAnAlteredTokenIsNobody()
        {
            var accessToken = (string)JObject.Parse(SignIn("<default-admin-password>").Body)["access_token"];

            site.Send("GET", "/api/nothing?signedIn", null, "Authorization: Bearer " + accessToken);
            site.Send("GET", "/api/nothing?altered", null, "Authorization: Bearer " + (accessToken[0] == 'A' ? "B" : "A") + accessToken.Substring(1));

            var adminLog = File.ReadAllText(Path.Combine(site.Root, "Log", "HttpResponse", "admin.log"));
            Assert.Contains("/api/nothing?signedIn", adminLog);
            Assert.DoesNotContain("altered", adminLog);
            Assert.Contains("/api/nothing?altered", File.ReadAllText(Path.Combine(site.Root, "Log", "HttpResponse", "Anonymous.log")));
        }

        [Fact]
        public void SignedInSuperAdminPassesThePermissionCheckUpToTheLicence()
        {
            var accessToken = (string)JObject.Parse(SignIn("<default-admin-password>").Body)["access_token"];

            var anonymous = site.Send("GET", "/api/signInProbe");
            Assert.Equal(401, anonymous.Status);
            Assert.Contains("Authorization has been denied", anonymous.Body);

            var signedIn = site.Send("GET", "/api/signInProbe", null, "Authorization: Bearer " + accessToken);
            Assert.Equal(401, signedIn.Status);
            Assert.Equal("NO_DONGLE", (string)JObject.Parse(signedIn.Body)["errorCode"]);
        }
    }
}
