/*
 * Checks how live oven state reaches SignalR clients. Ovens enter the shared registry
 * `VTARMViewerController.liveOvenManager` either from stored VP data or from uploader board
 * reports, and pushes go out through `DashboardHub` and `OvensHub` to in-process connections
 * opened with `HubConnections`. Each test connects a signed-in or anonymous principal and queues
 * every `OnMessage` call. It then triggers a server-side update, waits up to ten seconds for a
 * message and disconnects before asserting. The registry and `MyStatic.GlobalMeasureUnits` are
 * static state shared with other tests, so changed units are restored in `finally` blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Hubs;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXUtility;
using KICARMViewerDll.Data;
using KICARMViewerDll.LiveOvenManager;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests never touch the
    /// static registry or the database at the same time as other "Database" tests.
    /// </summary>
    [Collection("Database")]
    public class LiveOvenHubTests
    {
        /// <summary>
        /// A `GenericIdentity` with a non-empty name is authenticated, so this principal counts as
        /// signed in.
        /// </summary>
        private static readonly IPrincipal SignedIn = new GenericPrincipal(new GenericIdentity("viewer"), new string[0]);
        /// <summary>
        /// A `GenericIdentity` with an empty name reports `IsAuthenticated` as false, which is what
        /// makes this connection a guest.
        /// </summary>
        private static readonly IPrincipal Anonymous = new GenericPrincipal(new GenericIdentity(""), new string[0]);

        /// <summary>
        /// Returns the connection handle that `Invoke` and `Disconnect` later take, and routes only
        /// `OnMessage` calls into the queue, so other client methods never show up in the
        /// assertions.
        /// </summary>
        private static string Connect<THub>(IPrincipal user, BlockingCollection<object[]> received) where THub : Hub, new()
        {
            return HubConnections.Connect<THub>(user, (method, args) => { if (method == "OnMessage") received.Add(args); });
        }

        [Fact]
        public void StoredOvensComeIntoTheRegistryOfflineAndTheSignedInDashboardIsToldTheDongleIsMissing()
        {
            // The VP template names its oven "VP oven"; the replacement gives this test its own
            // oven, "Start oven", so `Single` below finds exactly one entry.
            VirtualProfileTests.Import(VirtualProfileTests.VPXml("Start run", "Start board", "LS", 1702000000, 0, "1:S-0001:30").Replace(">VP oven<", ">Start oven<"));
            var signedIn = new BlockingCollection<object[]>();
            var anonymous = new BlockingCollection<object[]>();
            var dashboard = Connect<DashboardHub>(SignedIn, signedIn);
            var guest = Connect<DashboardHub>(Anonymous, anonymous);

            // Reading ovens from the database is expected to push `DONGLE_ERROR` to signed-in
            // dashboards first; both connections are closed before any assertion, so a failing
            // assert never leaves them open.
            VTARMViewerController.UpdateOvenFromDatabase();
            object[] message;
            Assert.True(signedIn.TryTake(out message, 10000));
            HubConnections.Disconnect<DashboardHub>(dashboard);
            HubConnections.Disconnect<DashboardHub>(guest);

            Assert.Equal(DashBoardTypeHub.DONGLE_ERROR, message[0]);
            // The guest's queue must stay empty because dashboard pushes are meant for
            // authenticated users only.
            Assert.Empty(anonymous);
            var oven = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.Single(o => o.ovenIDForDisplay == "Start oven");
            Assert.False(oven.isVPRunning);
            Assert.Equal("IDS_OVEN_NOT_ONLINE", oven.message);
        }

        [Fact]
        public void BoardInfoFromTheUploaderPutsTheOvenInTheRegistryAndAnOfflineMessageTakesItOffline()
        {
            // A dual-rail welcome pack for lane 1 marked online, plus board info whose PWI of 97
            // and board count of 5 are expected to show up as "IDS_VP_WARNING_5" on the registry
            // entry.
            var online = JObject.Parse("{welcomePackDualRail:{isOnline:true,ovenName:'Board oven',computerID:'pcB',computerName:'Line B',isVPRunning:true,laneID:1}," +
                "boardInfo:{ovenName:'Board oven',productName:'Board P',boardCount:5,pwi:97,minPWI:40,maxPWI:97,isStartVP:true}}");
            GARDANIXLiveOven pcOven;
            bool isPCSyncUp;
            using (var model = new OvenFactoryModel(VTARMViewerController.liveOvenManager))
            {
                // `isPCSyncUp` comes back true for this first report from pcB; `pcOven` is the
                // live oven the model built from it.
                Assert.True(model.UpdateBoardInfo(online, out pcOven, out isPCSyncUp));
                Assert.True(isPCSyncUp);
                var oven = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.Single(o => o.pcID == "pcB" && o.LaneID == 1);
                Assert.Equal("Board oven:5:Board P:IDS_VP_WARNING_5", oven.ovenID + ":" + oven.boardCount + ":" + oven.productName + ":" + oven.message);
                using (var locations = new GARDANIXAutouploadManagers())
                {
                    // The report is also stored on the computer record, and `SupportDualLane`
                    // reads lane 1's oven back out of `CurrentOvenInfo`.
                    Assert.Equal("Board oven", SupportDualLane.GetOvenIDFromCurrentOvenInfo(locations.GetAllComputer().Single(c => c.ComputerID == "pcB").CurrentOvenInfo, 1));
                }

                var viewer = new BlockingCollection<object[]>();
                // The viewer joins the oven's group before the offline report, so the push sent
                // next lands in its queue.
                var connection = Connect<OvensHub>(Anonymous, viewer);
                HubConnections.Invoke<OvensHub>(connection, "JoinOven", "Board oven");
                // The offline report carries only the identity fields and `isOnline:false`; it
                // must take the same pcB lane 1 entry off the running state.
                Assert.True(model.UpdateBoardInfo(JObject.Parse("{welcomePackDualRail:{isOnline:false,ovenName:'Board oven',computerID:'pcB',laneID:1}}"), out pcOven, out isPCSyncUp));
                OvensHub.SendLiveOvenData(pcOven.ovenID); // as updateBoardInfo hands it on
                object[] message;
                Assert.True(viewer.TryTake(out message, 10000));
                HubConnections.Disconnect<OvensHub>(connection);
                oven = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.Single(o => o.pcID == "pcB" && o.LaneID == 1);
                Assert.False(oven.isVPRunning);
                Assert.NotEqual(enLiveOvenStatus.RUNNING, oven.liveOvenStatus);
                Assert.Equal(OvenSingleLiveType.DATA_OVEN, message[0]);
                // The payload is a plain object, so it is serialised to a `JObject` to read the
                // nested `result.isVPRunning` flag.
                Assert.False((bool)JObject.FromObject(message[1])["result"]["isVPRunning"]);
            }
        }

        [Fact]
        public void AStoredProfileReachesTheSignedInDashboardsInTheUnitsSet()
        {
            DashBoardController.CalculateAndGetRecentProfiles();
            // The start time 4300000000 is far from the other tests' runs, so this profile is the
            // recent one being pushed.
            var profileID = PredictionTests.ImportRecordedProfile("Recent push board", start: 4300000000L);
            var signedIn = new BlockingCollection<object[]>();
            var dashboard = Connect<DashboardHub>(SignedIn, signedIn);
            // Temperature unit 1 is Fahrenheit (230 °C shows as 446 in the process window test),
            // so the pushed setpoints should come converted.
            MyStatic.GlobalMeasureUnits = new MeasureUnit { Temperature = 1 };
            object[] message;
            try
            {
                DashboardHub.SendRecentProfile(profileID, 4300000000L, ResponseType.IS_SUCCESS_INSERT);
                // Other dashboard messages can arrive first, so the loop discards them until a
                // `RECENT_PROFILE` message appears; each wait fails the test after ten seconds of
                // silence.
                do
                {
                    Assert.True(signedIn.TryTake(out message, 10000));
                }
                while (!DashBoardTypeHub.RECENT_PROFILE.Equals(message[0]));
            }
            finally
            {
                // Units go back to the default even when an assertion fails, because other tests
                // read the same static setting.
                MyStatic.GlobalMeasureUnits = new MeasureUnit();
                HubConnections.Disconnect<DashboardHub>(dashboard);
            }
            var pushed = JObject.FromObject(message[1]);
            Assert.Equal(profileID, (Guid)pushed["profileID"]);
            Assert.Equal("Recent push board.kic", (string)pushed["mainProfile"]["profileName"]);
            // The conversion works out as 260 × 9/5 + 32 = 500.
            Assert.Equal(500f, (float)pushed["mainProfile"]["zoneSetpointsTop"][3]); // 260 °C
        }

        [Fact]
        public void AJoinedConnectionGetsItsOvensPushesOnlyAndAnUnknownOvenIsAnError()
        {
            // The two ovens sit on lanes 0 and 1 of the same computer, pcH, so the registry holds
            // both.
            VTARMViewerController.liveOvenManager.AddOven(new GARDANIXLiveOven("pcH", "Hub oven 1", "Line H", "Hub oven 1", 0), 0);
            VTARMViewerController.liveOvenManager.AddOven(new GARDANIXLiveOven("pcH", "Hub oven 2", "Line H", "Hub oven 2", 1), 0);
            var first = new BlockingCollection<object[]>();
            var second = new BlockingCollection<object[]>();
            var left = new BlockingCollection<object[]>();
            var lost = new BlockingCollection<object[]>();
            var connections = new[] { Connect<OvensHub>(Anonymous, first), Connect<OvensHub>(Anonymous, second), Connect<OvensHub>(Anonymous, left), Connect<OvensHub>(Anonymous, lost) };
            // The trailing space is intentional: this connection still receives "Hub oven 1"
            // pushes, so the join is expected to match the oven despite the space.
            HubConnections.Invoke<OvensHub>(connections[0], "JoinOven", "Hub oven 1 ");
            HubConnections.Invoke<OvensHub>(connections[1], "JoinOven", "Hub oven 2");
            HubConnections.Invoke<OvensHub>(connections[2], "JoinOven", "Hub oven 1");
            // Joining and then leaving must leave this connection with no pushes at all.
            HubConnections.Invoke<OvensHub>(connections[2], "LeaveOven", "Hub oven 1");
            // An oven the registry does not know gets an `ERROR` message with "-1" back, and
            // nothing else.
            HubConnections.Invoke<OvensHub>(connections[3], "JoinOven", "Nowhere");

            OvensHub.SendLiveOvenData("Hub oven 1");
            OvensHub.SendLiveOvenData("Hub oven 2");
            object[] toFirst, toSecond;
            Assert.True(first.TryTake(out toFirst, 10000));
            Assert.True(second.TryTake(out toSecond, 10000));
            // Gives any stray pushes time to arrive before the emptiness checks; without the
            // pause, `Assert.Empty` could pass only because delivery had not happened yet.
            Thread.Sleep(200);
            foreach (var connection in connections)
            {
                HubConnections.Disconnect<OvensHub>(connection);
            }

            Assert.Equal(OvenSingleLiveType.DATA_OVEN, toFirst[0]);
            Assert.Equal("Hub oven 1", JObject.FromObject(toFirst[1])["result"]["ovenIDForDisplay"].ToString());
            Assert.Equal("Hub oven 2", JObject.FromObject(toSecond[1])["result"]["ovenIDForDisplay"].ToString());
            // `first` holds exactly one message, proving the "Hub oven 2" push did not reach it.
            Assert.Empty(first);
            Assert.Empty(left);
            Assert.Equal(new object[] { OvenSingleLiveType.ERROR, "-1" }, lost.Single());
        }
    }
}
