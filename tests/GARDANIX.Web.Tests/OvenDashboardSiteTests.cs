/*
 * Requests the oven dashboard page through the shared `SiteHost` fixture. With an `ovenID` query
 * it expects a 200 page showing the oven heading and a 5000 refresh attribute; without one it
 * expects a 302 redirect.
 */
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Site")]
    public class OvenDashboardSiteTests
    {
        private readonly SiteHost site;

        public OvenDashboardSiteTests(SiteHost site)
        {
            this.site = site;
        }

        [Fact]
        public void OvenDashboardShowsTheOvenAndSendsToTheHomePageWithoutOne()
        {
            var page = site.Send("GET", "/OvenDashboard/Index?ovenID=Oven%20A");
            Assert.Equal(200, page.Status);
            Assert.Contains("<h1>Oven Oven A</h1>", page.Body);
            Assert.Contains("data-refresh=\"5000\"", page.Body);

            var redirect = site.Send("GET", "/OvenDashboard/Index");
            Assert.Equal(302, redirect.Status);
        }
    }
}
