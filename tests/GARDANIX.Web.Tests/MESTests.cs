/*
 * Exercises the MES REST API `KICMESRestAPI` against VP data imported into the test database, and
 * the `MESOvenStatus` wrapper of a live oven. Boards from `VPXml` enter the oven at start +
 * 60·index, so each board query uses a time chosen around those entry times. API results are
 * wrapped in `PWIOfBoard` and `MESRecipe` before comparison. The recipe test adds a stored profile
 * later than the runs to show that the newest source wins.
 */
using System.Linq;
using System.Threading.Tasks;
using GARDANIX.Web.Controllers.MES;
using GARDANIX.Web.Controllers.MES.JsonClass;
using GARDANIXDatabaseModels.DataAccessBusiness;
using KICARMViewerDll.GARDANIX;
using KICARMViewerDll.LiveOvenManager;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class MESTests
    {
        /// <summary>A VP data file of the MES oven whose baseline has two zones; each board is "index:barcode:PWI", entering 60 s apart.</summary>
        private static string VPXml(string vpName, string product, long start, string recipe, float top, params string[] boards)
        {
            // Zone 1's bottom setpoint is top − 10, and zone 2 is fixed at 240/230. Each board
            // string is split on ':' into index, barcode and PWI; with start 1710000000,
            // "2:M-0002:80" enters at 1710000120.
            return "<VPDataHeaderStruct><vpDataName>" + vpName + "</vpDataName><productName>" + product + "</productName><ovenName>MES oven</ovenName><lotID>L</lotID><vpStartTime>" + start +
                "</vpStartTime><lastUpdatedTime>" + (start + 600) + "</lastUpdatedTime><pxStructure><numberOfZone>2</numberOfZone><originalConveyorSpeed>80.5</originalConveyorSpeed>" +
                "<zoneSetpointsTop><float>" + top + "</float><float>240</float></zoneSetpointsTop><zoneSetpointsBottom><float>" + (top - 10) + "</float><float>230</float></zoneSetpointsBottom>" +
                "<processWindowSpecs><baseOvenRecipe>" + recipe + "</baseOvenRecipe></processWindowSpecs></pxStructure><boardInfoList>" +
                string.Concat(boards.Select(b => b.Split(':')).Select(b => "<BoardInfo><boardIndex>" + b[0] + "</boardIndex><barcode>" + b[1] + "</barcode><timeBoardEnteredOven>" +
                    (start + 60 * int.Parse(b[0])) + "</timeBoardEnteredOven><displayHighestPWI>" + b[2] + "</displayHighestPWI></BoardInfo>")) + "</boardInfoList></VPDataHeaderStruct>";
        }

        [Fact]
        public async Task BoardQueryFindsTheLastBoardOfTheProductThatEnteredTheOvenByThatTime()
        {
            // The three boards enter at 1710000060, 1710000120 and 1710000180.
            VirtualProfileTests.Import(VPXml("MES run A", "MES board", 1710000000, "R1", 200, "1:M-0001:35.5", "2:M-0002:80", "3:M-0003:52"));
            using (var api = new KICMESRestAPI())
            {
                // The query time 1710000150 falls between board 2 (…120) and board 3 (…180), so
                // the last board in by then is M-0002 with PWI 80.
                var board = new PWIOfBoard(await api.GetPWIOfBoard("MES board", "MES oven", 1710000150));
                Assert.Equal(new object[] { "M-0002", 80f, "MES board", "MES oven" }, new object[] { board.Barcode, board.PWI, board.Product, board.OvenID });
                // The entry time comes back as local time in `yyyyMMddHHmmssfffzzz` form, so the
                // expected value is built the same way rather than hard-coded.
                Assert.Equal(System.DateTimeOffset.FromUnixTimeSeconds(1710000120).LocalDateTime.ToString("yyyyMMddHHmmssfffzzz"), board.TimeBoardEnteredOven);
                // 1710000059 is one second before board 1 enters, so no board qualifies.
                Assert.Null(await api.GetPWIOfBoard("MES board", "MES oven", 1710000059));
                Assert.Null(await api.GetPWIOfBoard("MES board", "Unknown oven", 1710000150));
                Assert.Null(await api.GetPWIOfBoard("Unknown product", "MES oven", 1710000150));
            }
        }

        [Fact]
        public async Task RecipeIsTheSetpointsOfTheOvensMostRecentRunOrProfile()
        {
            VirtualProfileTests.Import(VPXml("MES run B", "MES recipe board", 1720000000, "R2", 210, "1:N-0001:20"));
            // Run C starts 100000 s after run B, so its recipe R3 is expected, with top 220 and
            // bottom 220 − 10 = 210.
            VirtualProfileTests.Import(VPXml("MES run C", "MES recipe board", 1720100000, "R3", 220, "1:N-0002:25"));
            using (var api = new KICMESRestAPI())
            {
                var recipe = new MESRecipe(await api.GetRecipe("MES oven"));
                Assert.Equal(new object[] { "R3", 2, 80.5 }, new object[] { recipe.RecipeName, recipe.NumberOfZones, recipe.ConveyorSpeed });
                Assert.Equal(new[] { "220/210", "240/230" }, recipe.SetPointValues.Select(s => s.Top + "/" + s.Bottom));

                // This profile starts at 1720200000, later than both runs, so it becomes the most
                // recent source: recipe R4 with one zone at 70 in conveyor speed.
                ProfileTests.Import("<CMainProfileStructure><ovenName>MES oven</ovenName><profileStartTime>1720200000</profileStartTime><numberOfZone>1</numberOfZone>" +
                    "<originalConveyorSpeed>70</originalConveyorSpeed><zoneSetpointsTop><float>250</float></zoneSetpointsTop><zoneSetpointsBottom><float>245</float></zoneSetpointsBottom>" +
                    "<processWindowSpecs><baseOvenRecipe>R4</baseOvenRecipe></processWindowSpecs></CMainProfileStructure>", "MES recipe board", "mes.kic");
                recipe = new MESRecipe(await api.GetRecipe("MES oven"));
                Assert.Equal(new object[] { "R4", 70.0, "250/245" }, new object[] { recipe.RecipeName, recipe.ConveyorSpeed, recipe.SetPointValues.Single().Top + "/" + recipe.SetPointValues.Single().Bottom });
                Assert.Null(await api.GetRecipe("Unknown oven"));
            }
        }

        [Fact]
        public void OvenStatusCarriesTheAlarmTextWithItsValues()
        {
            // The text dictionary must be loaded before `MESOvenStatus` is built, or the message
            // could not be rendered as text with the PWI 60 and Cpk 1.1 filled in.
            MESBaseApiController.LoadMessageTextDictionary();
            var liveOven = new GARDANIXLiveOven("pc1", "MES oven", "PC 1", "", 0) { isVPRunning = true, currentPWI = 60, cpk = 1.1f, boardCount = 3 };
            liveOven.CreateMessageAndStatus();
            // `Messsage` is spelled as the property is declared.
            var status = new MESOvenStatus(liveOven);
            Assert.Equal(new object[] { true, ARMVPAlarm.eVPAlarmColor.Yellow, 3 }, new object[] { status.IsOnline, status.Status, status.BoardCount });
            Assert.Equal("VP warning: the PWI of the last board is 60 and the Cpk is 1.1.", status.Messsage);
        }
    }
}
