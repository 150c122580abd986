/*
 * Tests the upload path below the web API. WebAPIRequestQueue runs queued requests on a handler
 * and keeps one result per computer. MigrateDataManager stores binary-serialized profiles and VP
 * runs and then reports them as duplicates. GARDANIXAutouploadManagers keeps computer records
 * across partial updates. Existence checks run both before and after storing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml.Linq;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility.PollConfig;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;
using KICXMLReader;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class AutouploadTests
    {
        /// <summary>What the uploader puts in FileData.</summary>
        private static byte[] Binary(object data)
        {
            // BinaryFormatter writes the whole object graph, so every type in it must be marked
            // serializable.
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, data);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns the last result seen even if it is still InProgress after 10 seconds, so the
        /// caller's assertion shows the timeout.
        /// </summary>
        private static WebAPIRequestQueue.WebAPIRequestResult WaitForResult(WebAPIRequestQueue queue, string computerId)
        {
            var watch = Stopwatch.StartNew();
            var result = queue.GetRequestResult(computerId) as WebAPIRequestQueue.WebAPIRequestResult;
            while (result.MyRequestStatus == WebAPIRequestQueue.RequestStatus.InProgress && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(10);
                result = queue.GetRequestResult(computerId) as WebAPIRequestQueue.WebAPIRequestResult;
            }
            return result;
        }

        [Fact]
        public void QueuedRequestsAreRunByTheHandlerAndTheLastResultIsKeptForTheirComputer()
        {
            var queue = new WebAPIRequestQueue { SleepTime = 10 };
            queue.StartQueue();
            var running = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The handler blocks on release, so "first" stays running while the later requests are
            // added. The result is handed back through the ref parameter.
            queue.MyProcessWebAPIRequest += (object sender, object requestData, ref object responseData) =>
            {
                running.Set();
                release.Wait(10000);
                responseData = new WebAPIRequestQueue.WebAPIRequestResult { MyRequestStatus = WebAPIRequestQueue.RequestStatus.Success, ReturnObject = requestData + " done" };
            };

            Assert.Equal(0, queue.AddRequestData("pc1", "first"));
            // Waits until the handler has started, so pc1 has a running request when the next ones
            // arrive.
            Assert.True(running.Wait(10000));
            Assert.Equal(0, queue.AddRequestData("pc2", "other"));
            // AddRequestData gives 0 for a computer with nothing running, and 1 when a request is
            // already running for it, as here for pc1.
            Assert.Equal(1, queue.AddRequestData("pc1", "second"));
            Assert.Equal(WebAPIRequestQueue.RequestStatus.InProgress, ((WebAPIRequestQueue.WebAPIRequestResult)queue.GetRequestResult("pc1")).MyRequestStatus);
            release.Set();

            // Only the latest pc1 request's result is kept: "second done", not "first done".
            Assert.Equal("second done", WaitForResult(queue, "pc1").ReturnObject);
            Assert.Equal("other done", WaitForResult(queue, "pc2").ReturnObject);
            // A computer that never queued anything has no result.
            Assert.Null(queue.GetRequestResult("unknown pc"));
        }

        [Fact]
        public void AnUploadedProfileIsStoredAndThenFoundByTheExistenceCheck()
        {
            // Fills only the fields that the existence check and the storing need.
            var xml = XElement.Parse("<CMainProfileStructure><ovenName>Upload oven</ovenName><profileStartTime>1650000000</profileStartTime><highestPWI>61.5</highestPWI>" +
                "<numberOfProductTCs>1</numberOfProductTCs><productTCLabels><string>TC1</string></productTCLabels></CMainProfileStructure>");
            MainProfileInterface profile = new XMLReader().GetMainProfileStructureFromXML(xml);
            profile.productName = "Upload board";
            profile.profileName = "upload.kic";
            // Matches the uploaded profile on oven, product, profile name and start time.
            var header = new ProfileHeaderInfo { ovenName = "Upload oven", productName = "Upload board", profileName = "upload.kic", startTime = 1650000000 };
            Assert.False(BaseApiController.migrateManager.CheckExistProfileData(header, 0).IsDuplicatedProfile);

            InsertdbReturnValue stored;
            using (var manager = new MigrateDataManager())
            {
                // FileData carries the profile as BinaryFormatter bytes, as the uploader sends it.
                stored = manager.MigrateProfileData(new AutoUploadData { FileData = Binary(profile), ComputerInfor = new ComputerInfor { ComputerID = "pcU" }, UserInfo = new UserInformation() });
            }
            var found = BaseApiController.migrateManager.CheckExistProfileData(header, 0);
            Assert.True(found.IsDuplicatedProfile);
            Assert.Equal(stored.ProfileHeaderId, found.ProfileHeaderId);
            // A start time one higher no longer matches, so the start time is part of the match.
            header.startTime++;
            Assert.False(BaseApiController.migrateManager.CheckExistProfileData(header, 0).IsDuplicatedProfile);
        }

        [Fact]
        public void AnUploadThatIsNoProfileIsRefused()
        {
            using (var manager = new MigrateDataManager())
            {
                // Bytes that are not a serialized graph, and a serialized object that is not a
                // profile, are both refused with GARDANIXException.
                Assert.Throws<GARDANIXException>(() => manager.MigrateProfileData(new AutoUploadData { FileData = new byte[] { 1, 2, 3 }, ComputerInfor = new ComputerInfor() }));
                Assert.Throws<GARDANIXException>(() => manager.MigrateProfileData(new AutoUploadData { FileData = Binary(new System.Text.StringBuilder("no profile")), ComputerInfor = new ComputerInfor() }));
                // Assert.Throws matches the exact type, so a header without a profile must throw a
                // plain Exception, not a subclass.
                var ex = Assert.Throws<Exception>(() => manager.MigrateProfileData(new AutoUploadData { FileData = Binary(new ProfileHeaderInfo()), ComputerInfor = new ComputerInfor() }));
                Assert.Equal("MainProfile is Null", ex.Message);
            }
        }

        [Fact]
        public void AnUploadedVPDataFileIsStoredAndThenFoundByTheExistenceCheckOfItsLaneAndStartBoard()
        {
            var vp = new VPDataHeaderStruct { vpDataName = "Upload run", productName = "Upload VP board", ovenName = "Upload VP oven", computerID = "pcV", vpStartTime = 1650000000,
                lastUpdatedTime = 1650000600, pxStructure = new CMainProfileStructure() };
            vp.boardInfoList.Add(new BoardInfo { boardIndex = 1, barcode = "U-0001", timeBoardEnteredOven = 1650000060, displayHighestPWI = 40 });
            var events = new Dictionary<string, VPEventSummaryInfo>();
            // VpEventSummaryInfos is sent as an empty serialized dictionary. LaneID 1 is the lane
            // that the check below has to match.
            var upload = new AutoUploadData { IsVPdata = true, FileData = Binary(vp), VpEventSummaryInfos = Binary(events), ComputerInfor = new ComputerInfor { ComputerID = "pcV" }, LaneID = 1 };
            // The check sends a header info rather than the full run, matching on name, product
            // and computer.
            var info = new VPDataHeaderInfo { vpDataName = "Upload run", productName = "Upload VP board", computerID = "pcV" };
            var check = new AutoUploadData { IsVPdata = true, FileData = Binary(info), LaneID = 1 };

            using (var manager = new MigrateDataManager())
            {
                Assert.False(manager.CheckExistVPData(check).IsDuplicatedProfile);
                var stored = manager.MigrateVPdata(upload);
                var found = manager.CheckExistVPData(check);
                Assert.True(found.IsDuplicatedProfile);
                Assert.Equal(stored.ProductionRunID, found.ProductionRunID);
                // The same header on lane 0 finds nothing.
                Assert.False(manager.CheckExistVPData(new AutoUploadData { FileData = Binary(info), LaneID = 0 }).IsDuplicatedProfile);
                // The stored run's only board has index 1, so a continuation starting at board 2
                // finds nothing.
                info.startBoardIndexForContinuedVP = 2;
                Assert.False(manager.CheckExistVPData(new AutoUploadData { FileData = Binary(info), LaneID = 1 }).IsDuplicatedProfile);
            }
        }

        [Fact]
        public void ALocationRegistersListsKeepsWhatAnUpdateLeavesOutAndUnmaps()
        {
            using (var manager = new GARDANIXAutouploadManagers())
            {
                Assert.True(manager.UpdateComputerName(new ComputerInfor { ComputerID = "loc-1", ComputerName = "Line 1", IsMapPing = true, NumberOfLicence = 2 }));
                // This update carries only CurrentOvenInfo. The next lines expect the name,
                // mapping flag and licence count from the first update to stay.
                Assert.True(manager.UpdateComputerName(new ComputerInfor { ComputerID = "loc-1", CurrentOvenInfo = "Oven A" }));
                var location = manager.GetAllComputer().Single(c => c.ComputerID == "loc-1");
                Assert.Equal("Line 1:True:2:Oven A", location.ComputerName + ":" + location.IsMapPing + ":" + location.NumberOfLicence + ":" + location.CurrentOvenInfo);
                Assert.NotEqual(default(DateTime), location.TimeConnect);

                // Sending the full record back with IsMapPing false unmaps the location.
                location.IsMapPing = false;
                Assert.True(manager.UpdateComputerName(location));
                Assert.False(manager.GetAllComputer().Single(c => c.ComputerID == "loc-1").IsMapPing);
            }
        }
    }
}
