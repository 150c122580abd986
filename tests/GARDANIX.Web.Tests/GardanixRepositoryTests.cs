/*
 * Tests GardanixRepository against the seeded database. A registered user signs in only with its
 * own password, and its role code maps to a role name. The seeded admin and the webApp client
 * exist. A remember-me token is stored and found again by user and IPv6 address.
 */
using System;
using System.Threading.Tasks;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Models;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class GardanixRepositoryTests
    {
        [Fact]
        public async Task RegisteredUserSignsInWithItsPasswordOnlyAndGetsTheRoleOfItsCode()
        {
            using (var repo = new GardanixRepository())
            {
                // The test expects role code 101 to give the Admin role.
                var result = await repo.RegisterUser(new RegistrationModel { UserName = "operator1", Email = "operator1@mail.example", FullName = "Operator", Password = "secret-1", UserRole = 101 });
                Assert.True(result.Succeeded);

                var user = await repo.ValidateUserAsync("operator1", "secret-1");
                Assert.NotNull(user);
                // A wrong password gives null, not an exception.
                Assert.Null(await repo.ValidateUserAsync("operator1", "wrong-password"));
                Assert.Equal(new[] { "Admin" }, await repo.GetUserRole(user.Id));
            }
        }

        [Fact]
        public async Task SeededAdminIsSuperAdmin()
        {
            using (var repo = new GardanixRepository())
            {
                var admin = await repo.FindUserByNameAsync("admin");
                Assert.Equal(new[] { "SuperAdmin" }, await repo.GetUserRole(admin.Id));
                Assert.NotNull(repo.FindClient("webApp"));
            }
        }

        [Fact]
        public async Task RememberMeTokenOfAnIPv6ClientIsStoredAndFound()
        {
            using (var repo = new GardanixRepository())
            {
                var admin = await repo.FindUserByNameAsync("admin");
                var token = repo.CreateRememberMeToken();
                token.UserId = admin.Id;
                // A full IPv6 address, longer than any IPv4 one, has to be stored and matched
                // exactly as given.
                token.IpAddress = "2001:db8:85a3:8d3:1319:8a2e:370:7348";
                token.Token = "remembered";
                token.TimeModified = DateTime.UtcNow;
                repo.AddOrUpdateRememberMeToken(token);
                Assert.Equal("remembered", repo.FindRememberMeTokenBy(admin.Id, "2001:db8:85a3:8d3:1319:8a2e:370:7348").Token);
            }
        }
    }
}
