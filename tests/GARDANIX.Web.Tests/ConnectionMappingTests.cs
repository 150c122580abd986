using System.Linq;
using GARDANIX.Web.Hubs;
using Xunit;

namespace GARDANIX.Web.Tests
{
    public class ConnectionMappingTests
    {
        [Fact]
        public void OvenViewersAreTrackedPerOvenUntilTheLastOneLeaves()
        {
            var viewers = new ConnectionMapping<string>();
            viewers.Add("oven-1", "c1");
            viewers.Add("oven-1", "c2");
            viewers.Add("oven-2", "c3");

            Assert.Equal(2, viewers.Count);
            Assert.Equal(new[] { "c1", "c2" }, viewers.GetConnections("oven-1").OrderBy(c => c));
            Assert.Equal("oven-2", viewers.GetKeyByConnectionId("c3"));

            viewers.Remove("oven-1", "c1");
            Assert.True(viewers.ContainsKey("oven-1"));
            viewers.Remove("oven-1", "c2");
            Assert.False(viewers.ContainsKey("oven-1"));
            Assert.Empty(viewers.GetConnections("oven-1"));
            Assert.Null(viewers.GetKeyByConnectionId("c1"));
        }
    }
}
