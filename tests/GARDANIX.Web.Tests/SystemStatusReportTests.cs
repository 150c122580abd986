/*
 * Builds the system status report from the admin tool controller and turns it into JSON. It then
 * checks the report against the machine it runs on: every non-loopback network card that has a
 * hardware address, a root disk entry, a GardanixDB entry, an SQLite database type and zero users.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using GARDANIX.Web.Controllers.Taltatia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class SystemStatusReportTests
    {
        [Fact]
        public void ReportListsThisMachinesNetworkCardsDisksAndDatabase()
        {
            var report = JObject.FromObject(new VTProfileAdminToolController().GenerateSystemStatusReport());

            var macs = report["macAddress"].Select(m => (string)m["MACAddress"]).ToList();
            // Cards with an empty physical address have no MAC to look for, so they are skipped;
            // BitConverter.ToString writes the bytes as dash-separated hex pairs, the form the
            // report must match.
            foreach (var card in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0))
            {
                Assert.Contains(BitConverter.ToString(card.GetPhysicalAddress().GetAddressBytes()), macs);
            }
            Assert.Contains(report["diskList"], d => ((string)d).StartsWith("/: "));
            Assert.Contains(report["dbList"], d => ((string)d).StartsWith("GardanixDB: "));
            Assert.StartsWith("SQLite ", (string)report["dbType"]);
            Assert.Equal(0, (int)report["numberOfUser"]);
        }
    }
}
