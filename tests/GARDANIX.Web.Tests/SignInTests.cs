/*
 * These tests drive the hosted site's /token endpoint and its protected API routes through the
 * shared SiteHost fixture. They cover password and refresh grants, client checks, bearer
 * validation, routing, and role and licence checks. Token posts a form body with a client part
 * appended, webApp by default. When a test needs a user or a token state that the API can't
 * create, it writes straight into the site's SQLite file through GardanixContext, opened on the
 * path under site.Root. All these tests share one site and one database, so each registers its own
 * user name.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Site")]
    public class SignInTests
    {
        /// <summary>
        /// SiteHost splits each header string at its first colon into a name and a value.
        /// </summary>
        private const string Form = "Content-Type: application/x-www-form-urlencoded";
        private readonly SiteHost site;

        public SignInTests(SiteHost site)
        {
            this.site = site;
        }

        /// <summary>
        /// The client part comes after an "&amp;" and defaults to the webApp client with no secret.
        /// </summary>
        private SiteHost.Response Token(string body, string client = "client_id=webApp")
        {
            return site.Send("POST", "/token", body + "&" + client, Form);
        }

        /// <summary>
        /// The password is escaped so characters such as "&amp;" or "+" don't break the form
        /// encoding.
        /// </summary>
        private SiteHost.Response SignIn(string password, string client = "client_id=webApp")
        {
            return Token("grant_type=password&username=admin&password=" + Uri.EscapeDataString(password), client);
        }

        /// <summary>
        /// This is the database file the site creates under its own App_Data folder.
        /// </summary>
        private string Database
        {
            get { return "data source=" + Path.Combine(site.Root, "App_Data", "GardanixDB.sqlite"); }
        }

        /// <summary>Registers a user in the site's database, in the role of the user code 1, with the password "name-secret".</summary>
        private async Task RegisterReadOnlyUser(string name)
        {
            // The UserManager is built on a UserStore over the same context, so the repository's
            // registration is written into the site's file. Both objects are disposed afterwards.
            using (var context = new GardanixContext(Database))
            using (var repo = new GardanixRepository(context, new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(context))))
            {
                await repo.RegisterUser(new RegistrationModel { UserName = name, Email = name + "@mail.example", Password = name + "-secret", UserRole = 1 });
            }
        }

        [Fact]
        public void PasswordGrantIssuesTokensOnlyForTheRightPassword()
        {
            // The right password gives 200 with a bearer access token and a refresh token. A wrong
            // one gives 400 with the OAuth error "invalid_grant".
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
            // An unregistered client_id gives 400 "invalid_clientId". For iOSApp a wrong
            // client_secret gives 400 and the right one gives 200.
            var unknown = SignIn("<default-admin-password>", "client_id=nobody");
            Assert.Equal(400, unknown.Status);
            Assert.Equal("invalid_clientId", (string)JObject.Parse(unknown.Body)["error"]);

            Assert.Equal(400, SignIn("<default-admin-password>", "client_id=iOSApp&client_secret=wrong").Status);
            Assert.Equal(200, SignIn("<default-admin-password>", "client_id=iOSApp&client_secret=" + Uri.EscapeDataString("<ios-app-client-secret>")).Status);
        }

        [Fact]
        public void RefreshGrantReplacesTheRefreshToken()
        {
            // A refresh returns a new refresh token. Sending the old one a second time then fails
            // with 400 "invalid_grant".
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

            // The two requests differ only by query string. Flipping the first character between
            // "A" and "B" makes the second token differ from the real one in every case.
            site.Send("POST", "/api/DashBoard/Ping?signedIn", "{}", "Authorization: Bearer " + accessToken);
            site.Send("POST", "/api/DashBoard/Ping?altered", "{}", "Authorization: Bearer " + (accessToken[0] == 'A' ? "B" : "A") + accessToken.Substring(1));

            // Each response is logged per user. The signed-in call lands in admin.log and the
            // altered one lands in Anonymous.log, so the altered token counted as no user.
            var adminLog = File.ReadAllText(Path.Combine(site.Root, "Log", "HttpResponse", "admin.log"));
            Assert.Contains("/api/DashBoard/Ping?signedIn", adminLog);
            Assert.DoesNotContain("altered", adminLog);
            Assert.Contains("/api/DashBoard/Ping?altered", File.ReadAllText(Path.Combine(site.Root, "Log", "HttpResponse", "Anonymous.log")));
        }

        [Fact]
        public void OnlyTheDeclaredRoutesReachAController()
        {
            // Even for a signed-in admin this path gives 404, and the body does not mention
            // "Database".
            var admin = site.SignIn();
            var response = site.Send("GET", "/api/VTProfileAdminTool", null, admin);
            Assert.Equal(404, response.Status);
            Assert.DoesNotContain("Database", response.Body);
        }

        [Fact]
        public async Task PermissionAdmitsTheRolesOfTheEntryPointAndSuperAdminUpToTheLicence()
        {
            // The viewer is registered in role 1 and then signed in through webApp with its
            // password "viewer-secret".
            await RegisterReadOnlyUser("viewer");
            var admin = site.SignIn();
            var viewer = "Authorization: Bearer " + (string)JObject.Parse(Token("grant_type=password&username=viewer&password=viewer-secret").Body)["access_token"];

            // With no token the request is refused with the framework's "Authorization has been
            // denied" message. With the viewer's token, the global setting gives 403.
            Assert.Contains("Authorization has been denied", site.Send("POST", "/api/vtconfigs/getUserSetting", "{}").Body);
            Assert.Equal(403, site.Send("POST", "/api/vtconfigs/getGlobalSetting", "{}", viewer).Status);
            // Requests that pass the role check go on to the licence check, which answers 401
            // "NO_DONGLE" in this site. That code is how these tests recognise a request that got
            // past the roles.
            foreach (var allowed in new[] { site.Send("POST", "/api/vtconfigs/getUserSetting", "{}", viewer), site.Send("POST", "/api/vtconfigs/getGlobalSetting", "{}", admin) })
            {
                Assert.Equal(401, allowed.Status);
                Assert.Equal("NO_DONGLE", (string)JObject.Parse(allowed.Body)["errorCode"]);
            }
        }

        [Fact]
        public async Task SignInPastItsLoginTimeoutOnEveryClientIsRefusedBeforeTheLicence()
        {
            // "late" signs in through webApp and through iOSApp, so it has one refresh token row
            // per client. Its webApp access token is kept for the requests.
            await RegisterReadOnlyUser("late");
            var late = "Authorization: Bearer " + (string)JObject.Parse(Token("grant_type=password&username=late&password=late-secret").Body)["access_token"];
            Token("grant_type=password&username=late&password=late-secret", "client_id=iOSApp&client_secret=" + Uri.EscapeDataString("<ios-app-client-secret>"));
            // Each call first moves one client's refresh token expiry to a minute ago, then asks
            // with the webApp access token. Single also asserts there is exactly one row for that
            // user and client.
            Func<string, string> expireThenAsk = client =>
            {
                using (var context = new GardanixContext(Database))
                {
                    context.RefreshTokens.Single(t => t.Subject == "late" && t.ClientId == client).ExpiresUtc = DateTime.UtcNow.AddMinutes(-1);
                    context.SaveChanges();
                }
                return (string)JObject.Parse(site.Send("POST", "/api/vtconfigs/getUserSetting", "{}", late).Body)["errorCode"];
            };

            // The order matters. With only the iOSApp token expired the request still reaches the
            // licence check (NO_DONGLE). Once webApp is expired too, every client is past its time
            // and the request is refused with AUT001 before the licence check.
            Assert.Equal("NO_DONGLE", expireThenAsk("iOSApp"));
            Assert.Equal("AUT001", expireThenAsk("webApp"));
        }
    }
}
