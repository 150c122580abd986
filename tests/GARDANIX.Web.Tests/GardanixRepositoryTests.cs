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
                var result = await repo.RegisterUser(new RegistrationModel { UserName = "operator1", Email = "operator1@mail.example", FullName = "Operator", Password = "secret-1", UserRole = 101 });
                Assert.True(result.Succeeded);

                var user = await repo.ValidateUserAsync("operator1", "secret-1");
                Assert.NotNull(user);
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
    }
}
