/*
 * These tests seed the shared site's database once, by running Import inside the site's
 * application domain. They then read the data back through the dashboard, barcode lookup, MES and
 * live oven endpoints. The static imported flag keeps later instances of this class from importing
 * again. Responses compressed with Deflate are read through Inflate. MES responses go through Mes,
 * which also checks the envelope timestamp. Fahrenheit and RestoreUnits swap the site's global
 * measure units around a single assertion and must be run as a pair.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using GARDANIX.Web.Utility;
using KICARMViewerDll.LiveOvenManager;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    /// <summary>Profiles and VP data imported into the site's database by the site's own importers, then asked for through the site.</summary>
    [Collection("Site")]
    public class SiteDataTests
    {
        private readonly SiteHost site;
        /// <summary>
        /// The flag is static, so it outlives the class instance that xUnit creates for each test.
        /// It lives in the test domain, while the imported data lives in the site's domain.
        /// </summary>
        private static bool imported;

        public SiteDataTests(SiteHost site)
        {
            this.site = site;
            if (!imported)
            {
                site.Send("POST", "/api/DashBoard/Ping", "{}"); // the site starts and creates its database
                // Import is static, so it can run as a CrossAppDomainDelegate. There it writes
                // through the site's own statics and database.
                site.Run(Import);
                imported = true;
            }
        }

        /// <summary>Runs in the site's domain: five recorded profiles, the newest of all, one with its VP enabled, a VP run of the MES oven and a live oven in the registry.</summary>
        private static void Import()
        {
            // The five start times lie 3600 seconds apart, for example site-0 at 4200000000 and
            // site-4 at 4200014400, so site-4 is the newest.
            for (int i = 0; i < 5; i++)
            {
                PredictionTests.ImportRecordedProfile("site-" + i, start: 4200000000L + i * 3600);
            }
            // This copy of the recorded profile, with its VP fields set, becomes the "Site MES
            // board" product used by the process window and statistics queries.
            var vpProfile = XElement.Parse(PredictionTests.RecordedProfileXml());
            vpProfile.Element("prophetEnabled").Value = "true";
            vpProfile.Element("vpCreationStatus").Value = "1";
            ProfileTests.Import(vpProfile.ToString(), "Site MES board", "site-mes.kic");
            // The recorded profile's child elements are joined into one string and embedded as the
            // run's pxStructure.
            var px = string.Concat(XElement.Parse(PredictionTests.RecordedProfileXml()).Elements());
            // The run starts at 1710000000 and each board enters 60 seconds per index later. Board
            // 1 (S-0001, PWI 35.5) enters at 1710000060 and board 2 (S-0002, PWI 80) at
            // 1710000120.
            VirtualProfileTests.Import("<VPDataHeaderStruct><vpDataName>Site run</vpDataName><productName>Site VP board</productName><ovenName>MES oven</ovenName><lotID>L</lotID>" +
                "<vpStartTime>1710000000</vpStartTime><lastUpdatedTime>1710000600</lastUpdatedTime><pxStructure>" + px + "</pxStructure><boardInfoList>" +
                string.Concat(new[] { "1:S-0001:35.5", "2:S-0002:80" }.Select(b => b.Split(':')).Select(b => "<BoardInfo><boardIndex>" + b[0] + "</boardIndex><barcode>" + b[1] +
                    "</barcode><timeBoardEnteredOven>" + (1710000000 + 60 * int.Parse(b[0])) + "</timeBoardEnteredOven><displayHighestPWI>" + b[2] + "</displayHighestPWI></BoardInfo>")) +
                "</boardInfoList></VPDataHeaderStruct>");
            // The live oven is built with computer "Site PC" and lane 1, which the oven status
            // query uses later. Its message and status are created before it is added to the
            // site's live oven manager.
            var liveOven = new GARDANIXLiveOven("site-pc", "Site live oven", "Site PC", "", 1) { isVPRunning = true, currentPWI = 60, cpk = 1.1f, boardCount = 3, productName = "Site VP board" };
            liveOven.CreateMessageAndStatus();
            MyStatic.MyLiveOvenManager.AddOven(liveOven, 0);
        }

        /// <summary>
        /// This holds the units that were in force before Fahrenheit ran. It is used in the site's
        /// domain, because both methods run there through site.Run.
        /// </summary>
        private static MeasureUnit siteUnits;

        private static void Fahrenheit()
        {
            siteUnits = MyStatic.GlobalMeasureUnits;
            // The whole MeasureUnit object is replaced, so RestoreUnits must put the saved object
            // back.
            MyStatic.GlobalMeasureUnits = new MeasureUnit { Temperature = 1 };
        }

        private static void RestoreUnits()
        {
            MyStatic.GlobalMeasureUnits = siteUnits;
        }

        /// <summary>The body of a [DeflateCompression] action.</summary>
        internal static string Inflate(SiteHost.Response response)
        {
            // This reads the raw response bytes rather than Body, because the compressed data is
            // not readable as text.
            using (var reader = new StreamReader(new DeflateStream(new MemoryStream(response.Bytes), CompressionMode.Decompress)))
            {
                return reader.ReadToEnd();
            }
        }

        private JObject Mes(string path)
        {
            var response = site.Send("GET", path);
            Assert.Equal(200, response.Status);
            var message = JObject.Parse(response.Body);
            // The 17 digits are yyyyMMddHHmmssfff, followed by the UTC offset, with or without a
            // colon.
            Assert.Matches(@"^\d{17}[+-]\d\d:?\d\d$", (string)message["msgEnvelope"]["dateTime"]);
            return message;
        }

        private static string MesTime(long unixSeconds)
        {
            // The value is local time in the same form as the envelope timestamp. Its "+" is
            // escaped as %2B, because a raw "+" in a query string decodes to a space.
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime.ToString("yyyyMMddHHmmssfffzzz").Replace("+", "%2B");
        }

        [Fact]
        public void ProfileXmlIsAnEmptyProfile()
        {
            var xml = site.Send("GET", "/api/vtprofiles/getProfileXML");
            Assert.Equal(200, xml.Status);
            // The search starts at index 1, so parsing begins at the first "<" after the body's
            // opening character.
            Assert.Equal("CMainProfileStructure", XElement.Parse(xml.Body.Substring(xml.Body.IndexOf('<', 1))).Name.LocalName);
        }

        [Fact]
        public void SignedInUserGetsTheNewestFourProfilesInTheUnitsSet()
        {
            var admin = site.SignIn();
            var recent = site.Send("GET", "/api/DashBoard/GetRecentProfiles", null, admin);
            Assert.Equal(200, recent.Status);
            // The four newest come newest first, and site-0, the oldest of the five, is left out.
            Assert.Equal(new[] { "site-4.kic", "site-3.kic", "site-2.kic", "site-1.kic" }, JArray.Parse(Inflate(recent)).Select(p => (string)p["mainProfile"]["profileName"]));
            // The swap happens in the site's domain. The finally block restores the units, so
            // other tests on the shared site see the original ones.
            site.Run(Fahrenheit);
            try
            {
                // A top setpoint of 260 °C in zone index 3 reads as 500 once the units are
                // switched: 260 × 9/5 + 32 = 500.
                Assert.Equal(500f, (float)JArray.Parse(Inflate(site.Send("GET", "/api/DashBoard/GetRecentProfiles", null, admin)))[0]["mainProfile"]["zoneSetpointsTop"][3]); // 260 °C
            }
            finally
            {
                site.Run(RestoreUnits);
            }
        }

        [Fact]
        public void BarcodeLookupAnswersTheViewerUrlOfTheBoard()
        {
            // S-0002 is board index 2 of the run, so its URL names BoardIndex=2 together with the
            // run's 36-character VpID.
            var board = JObject.Parse(site.Send("GET", "/api/BarcodeLookup?barcode=S-0002").Body)["msgBody"];
            Assert.Equal("Success", (string)board["status"]);
            Assert.Matches(@"^http://[^/]+/ViewVpProfile\?VpID=[0-9a-f-]{36}&BoardIndex=2&IsShowNextBoard=0$", (string)board["url"]);

            // An unknown barcode still answers, with status "Fail" and an empty URL.
            var unknown = JObject.Parse(site.Send("GET", "/api/BarcodeLookup?barcode=S-9999").Body)["msgBody"];
            Assert.Equal("", (string)unknown["url"]);
            Assert.Equal("Fail", (string)unknown["status"]);
        }

        [Fact]
        public void MesBoardQueriesAnswerTheBoardThatEnteredByThatTime()
        {
            // At 1710000150 both boards have entered (board 2 at 1710000120), and the latest one,
            // S-0002, is answered with its PWI of 80.
            var pwi = Mes("/api/PWIOfBoard?product=Site%20VP%20board&ovenID=MES%20oven&dateTime=" + MesTime(1710000150));
            Assert.Equal("Success", (string)pwi["msgBody"]["status"]);
            Assert.Equal("S-0002", (string)pwi["msgBody"]["pwiOfBoard"]["barcode"]);
            Assert.Equal(80f, (float)pwi["msgBody"]["pwiOfBoard"]["pwi"]);

            // The conveyor speed of 30 and the zone index 3 top setpoint of 260 come from the
            // recorded profile embedded in the run.
            var data = Mes("/api/ProductionData?product=Site%20VP%20board&ovenID=MES%20oven&dateTime=" + MesTime(1710000150));
            Assert.Equal("Success", (string)data["msgBody"]["status"]);
            var board = data["msgBody"]["productionData"];
            Assert.Equal(new object[] { "S-0002", 30f, 260f }, new object[] { (string)board["barcode"], (float)board["conveyorSpeed"], (float)board["setPointValues"][3]["top"] });

            // An unknown oven or an unparsable dateTime still gives a 200 envelope, but with
            // status "Fail" and, for PWI, no board.
            var unknownOven = Mes("/api/PWIOfBoard?product=Site%20VP%20board&ovenID=Nowhere&dateTime=" + MesTime(1710000150));
            Assert.Equal("Fail", (string)unknownOven["msgBody"]["status"]);
            Assert.Null((string)unknownOven["msgBody"]["pwiOfBoard"]);
            var malformed = Mes("/api/ProductionData?product=Site%20VP%20board&ovenID=MES%20oven&dateTime=yesterday");
            Assert.Equal("Fail", (string)malformed["msgBody"]["status"]);
        }

        [Fact]
        public void MesStatusComesFromTheLiveOvenAndProductSetUpFromTheLastProfile()
        {
            // Unknown ovens fail whether they are asked for by oven ID or by computer and lane.
            // Lane 0 is included as well as lane 1.
            foreach (var path in new[] { "/api/OvenStatus?ovenID=Nowhere", "/api/OvenStatus?computerName=Nowhere&laneID=0", "/api/VPProcessStatus?ovenID=Nowhere", "/api/VPProcessStatus?computerName=Nowhere&laneID=1" })
            {
                Assert.Equal("Fail", (string)Mes(path)["msgBody"]["status"]);
            }
            // Computer "Site PC" with lane 1 finds the oven added by Import, with its PWI of 60
            // and board count of 3.
            var oven = Mes("/api/OvenStatus?computerName=Site%20PC&laneID=1")["msgBody"];
            Assert.Equal(new object[] { "Success", "Site live oven", 60f }, new object[] { (string)oven["status"], (string)oven["latestStatus"]["ovenId"], (float)oven["latestStatus"]["currentPWI"] });
            var vp = Mes("/api/VPProcessStatus?ovenID=Site%20live%20oven")["msgBody"]["vpProcessStatus"];
            Assert.Equal(new object[] { "Site VP board", 3 }, new object[] { (string)vp["productName"], (int)vp["boardCount"] });

            // Only the VP-enabled "Site MES board" product has a process window, and its spec is
            // named "PW Prediction". An unknown product fails.
            var window = Mes("/api/ProcessWindow?product=Site%20MES%20board");
            Assert.Equal("Success", (string)window["msgBody"]["status"]);
            Assert.Equal("PW Prediction", (string)window["msgBody"]["processWindow"]["processSpecName"]);
            Assert.Equal("Fail", (string)Mes("/api/ProcessWindow?product=Nothing")["msgBody"]["status"]);

            var statistics = Mes("/api/ProfileStatistics?productName=Site%20MES%20board&ovenID=Prediction%20oven&dateTime=" + MesTime(1640000000));
            Assert.Equal("Success", (string)statistics["msgBody"]["status"]);
            // The first section of the spec's thermocouple list holds two entries.
            Assert.Equal(2, ((JArray)statistics["msgBody"]["profileStatistic"]["processSpecTCForSections"][0]).Count);
        }

        [Fact]
        public void AllOvenDataAnswersTheLiveOvenAndNothingForAnUnknownOne()
        {
            // GetAllOvenData is compressed. For an unknown oven it answers null oven info and an
            // empty board list rather than an error.
            var live = JObject.Parse(Inflate(site.Send("POST", "/api/ovensLiveData/GetAllOvenData", "{\"ovenIDForDisplay\":\"Site live oven\"}")));
            Assert.Equal("Site live oven", (string)live["OvenInfo"]["ovenIDForDisplay"]);
            var unknown = JObject.Parse(Inflate(site.Send("POST", "/api/ovensLiveData/GetAllOvenData", "{\"ovenIDForDisplay\":\"Nowhere\"}")));
            Assert.Equal(JTokenType.Null, unknown["OvenInfo"].Type);
            Assert.Empty(unknown["LiveData"]["ReturnBoardInfos"]);
        }
    }
}
