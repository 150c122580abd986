/*
 * Writes imported profiles and VP data files into the hub database with raw SQL, each writing call
 * in its own transaction and both writing methods serialised by one static lock. Both writing
 * methods first resolve the oven lane through FindOrCreateOven, then look for an already stored
 * row by its natural key: a match is rewritten only when allowOverride is set, and otherwise it is
 * only flagged in the result. AddVPData keeps the VP header as XML without its boards, stores each
 * board and each event not yet stored as its own row, and reports the run's board total. The two
 * Check methods run the same key look-ups read-only, without the lock or a transaction, and create
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using GARDANIXDataBusiness;
using GARDANIXDataStructure;
using KICXMLReader.ExPortXML;

namespace MigrationData.Migration
{
    /// <summary>Stores imported profiles and VP data in the KICHUB database.</summary>
    public class MigrateManager
    {
        /// <summary>
        /// Shared by both writing methods, so within this process only one import writes at a time.
        /// The look-up-then-insert steps below rely on this, so that two threads cannot both miss a
        /// row and both insert it.
        /// </summary>
        private static readonly object importLock = new object();
        private static readonly XmlSerializer VPDataSerializer = new XmlSerializer(typeof(VPDataHeaderStruct));
        private static readonly XmlSerializer BoardSerializer = new XmlSerializer(typeof(BoardInfo));

        /// <summary>
        /// Stores a profile and its header under productName; its oven lane is created when it is new (OvenCreatedResult 1).
        /// A profile already stored (same product, oven, name and start time) is replaced when allowOverride is set,
        /// otherwise it is left as it is.
        /// </summary>
        public InsertdbReturnValue MigrateProfileFromMainProfileInterface(MainProfileInterface px, UserInformation user, ComputerInfor computer, string productName,
            string hashFile, int laneID, bool allowOverride)
        {
            // Start time and display oven are filled before any database work, so the caller gets
            // them for new, duplicate and overridden profiles alike.
            var result = new InsertdbReturnValue { StartTime = px.profileStartTime, OvenIDForDisplay = px.ovenName };
            // The profile XML is built outside the lock. The same string is stored for a new
            // profile and on override.
            var profileXml = new ExPortXMLFile().GetElementForProfile(px).ToString();
            var processWindowName = px.processWindowSpecs == null ? null : px.processWindowSpecs.processSpecName;
            lock (importLock)
            {
                // Disposing the transaction without reaching Commit rolls back every write of this
                // call, including an oven lane created by FindOrCreateOven.
                using (var db = new KICHUBDbContext())
                using (var transaction = db.Database.BeginTransaction())
                {
                    var ovenID = FindOrCreateOven(db, px.ovenName, laneID, computer, result);

                    // A stored profile is matched by oven lane, product, profile name and start
                    // time. IS, unlike =, also matches when the stored value and the argument are
                    // both NULL, so a profile without a product name still finds its earlier copy.
                    var existingID = db.Database.SqlQuery<string>("SELECT ProfileID FROM ProfileHeader WHERE OvenID = @p0 AND ProductName IS @p1 AND ProfileName IS @p2 AND StartTime = @p3",
                        ovenID, productName, px.profileName, px.profileStartTime).FirstOrDefault();
                    if (existingID != null)
                    {
                        result.IsDuplicatedProfile = true;
                        result.ProfileHeaderId = Guid.Parse(existingID);
                        if (allowOverride)
                        {
                            // Override rewrites the descriptive columns and the XML but keeps the
                            // key columns and StartTime, so the profile keeps its id.
                            db.Database.ExecuteSqlCommand("UPDATE ProfileHeader SET ProcessWindowName = @p0, ProfileDescription = @p1, ComputerID = @p2, HighestPWI = @p3, LastModified = @p4 WHERE ProfileID = @p5",
                                processWindowName, px.profileDescription, computer.ComputerID, px.highestPWI, px.lastModified, existingID);
                            db.Database.ExecuteSqlCommand("UPDATE ProfileData SET ProfileXML = @p0 WHERE ProfileID = @p1", profileXml, existingID);
                            result.IsOverride = true;
                        }
                        else
                        {
                            // Nothing of the profile is written, but the Commit below still keeps
                            // any oven row created or updated for this import.
                            result.IsDuplicatedNotUpdate = true;
                        }
                    }
                    else
                    {
                        result.ProfileHeaderId = Guid.NewGuid();
                        db.Database.ExecuteSqlCommand("INSERT INTO ProfileHeader (ProfileID, OvenID, ProductName, ProfileName, ProcessWindowName, ProfileDescription, ComputerID, HighestPWI, StartTime, LastModified) " +
                            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                            result.ProfileHeaderId.ToString(), ovenID, productName, px.profileName, processWindowName, px.profileDescription, computer.ComputerID, px.highestPWI, px.profileStartTime, px.lastModified);
                        db.Database.ExecuteSqlCommand("INSERT INTO ProfileData (ProfileID, ProfileXML) VALUES (@p0, @p1)", result.ProfileHeaderId.ToString(), profileXml);
                    }
                    transaction.Commit();
                }
            }
            return result;
        }

        /// <summary>The oven lane of an import (name and lane), created with its oven PC when it is new (OvenCreatedResult 1); a stored one gets the oven PC when it has none.</summary>
        private static string FindOrCreateOven(KICHUBDbContext db, string ovenName, int laneID, ComputerInfor computer, InsertdbReturnValue result)
        {
            // A lane is found by oven name and lane number only. The oven PC is not part of the
            // key, so the same oven name imported from another PC reuses this row.
            var ovenID = db.Database.SqlQuery<string>("SELECT OvenID FROM Oven WHERE OvenName = @p0 AND LaneID = @p1", ovenName, laneID).FirstOrDefault();
            if (ovenID == null)
            {
                ovenID = Guid.NewGuid().ToString();
                // A new lane records the importing oven PC and the local creation time. Only this
                // branch sets OvenCreatedResult, which otherwise keeps its default.
                db.Database.ExecuteSqlCommand("INSERT INTO Oven (OvenID, OvenName, ComputerID, LaneID, CreatedDate) VALUES (@p0, @p1, @p2, @p3, @p4)", ovenID, ovenName, computer.ComputerID, laneID, DateTime.Now);
                result.OvenCreatedResult = (int)OvenOperationResult.IS_CREATED_SUCCESSFULLY;
            }
            else
            {
                // A stored lane takes this oven PC only while it has none; an oven PC already
                // recorded is never replaced.
                db.Database.ExecuteSqlCommand("UPDATE Oven SET ComputerID = @p0 WHERE OvenID = @p1 AND ComputerID IS NULL", computer.ComputerID, ovenID);
            }
            return ovenID;
        }

        /// <summary>
        /// Stores a VP data file with its events in the production run of its VP (name, product, oven PC and lane); the run, and its
        /// oven lane, are created when they are new (OvenCreatedResult 1). A file continuing a stored VP (startBoardIndexForContinuedVP
        /// not yet stored) adds its boards to the run. A file already stored (same run and start board index) is replaced when
        /// allowOverride is set, otherwise it is left as it is. Events already stored with the run are not stored again.
        /// </summary>
        public InsertdbReturnValue AddVPData(VPDataHeaderStruct vp, Dictionary<string, VPEventSummaryInfo> events, ComputerInfor computer, string hashFile, int laneID,
            UserInformation user, bool allowOverride)
        {
            var result = new InsertdbReturnValue { StartTime = vp.vpStartTime, OvenIDForDisplay = vp.ovenName };
            var headerXml = new XDocument();
            using (var writer = headerXml.CreateWriter())
            {
                VPDataSerializer.Serialize(writer, vp);
            }
            // The serializer writes the board list into the header, so it is cut out here and
            // HeaderXML holds header fields only. The boards go to VPBoard, one row each, in the
            // loop below.
            headerXml.Root.Element("boardInfoList").Remove();
            // The events of all event files for this VP are flattened into one list ordered by
            // time. A null dictionary means no events.
            var eventInfos = events == null ? new List<EventInfo>() : events.Values.SelectMany(e => e.eventInfoList).OrderBy(e => e.currentTime).ToList();
            lock (importLock)
            {
                using (var db = new KICHUBDbContext())
                using (var transaction = db.Database.BeginTransaction())
                {
                    var ovenID = FindOrCreateOven(db, vp.ovenName, laneID, computer, result);

                    // A production run is keyed by VP data name, product, oven PC and lane, not by
                    // the oven row. This lets each continuation file of the same VP on that PC and
                    // lane find the run again.
                    var runID = db.Database.SqlQuery<string>("SELECT ProductionRunID FROM ProductionRun WHERE VPDataName = @p0 AND ProductName IS @p1 AND ComputerID IS @p2 AND LaneID = @p3",
                        vp.vpDataName, vp.productName, computer.ComputerID, laneID).FirstOrDefault();
                    string vpID = null;
                    if (runID == null)
                    {
                        runID = Guid.NewGuid().ToString();
                        db.Database.ExecuteSqlCommand("INSERT INTO ProductionRun (ProductionRunID, OvenID, VPDataName, ProductName, ProcessWindowName, LotID, ComputerID, LaneID, VPStartTime, LastUpdatedTime) " +
                            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                            runID, ovenID, vp.vpDataName, vp.productName, vp.processSpecName, vp.lotID, computer.ComputerID, laneID, vp.vpStartTime, vp.lastUpdatedTime);
                    }
                    else
                    {
                        // Within a stored run, a file is identified by the board index it starts
                        // at. For example, a run holding files that start at 0 and 500 takes a
                        // file starting at 1000 as a continuation, and one starting at 500 as a
                        // duplicate.
                        vpID = db.Database.SqlQuery<string>("SELECT VPID FROM VPData WHERE ProductionRunID = @p0 AND StartBoardIndex = @p1", runID, vp.startBoardIndexForContinuedVP).FirstOrDefault();
                    }
                    result.ProductionRunID = Guid.Parse(runID);

                    if (vpID != null)
                    {
                        result.IsDuplicatedProfile = true;
                        if (!allowOverride)
                        {
                            result.IsDuplicatedNotUpdate = true;
                            // Committing before returning keeps any oven lane change made above;
                            // neither the boards nor the events of the duplicate are stored.
                            transaction.Commit();
                            return result;
                        }
                        // The overridden file's boards are deleted first, so boards missing from
                        // the new copy do not remain. The loop below inserts its boards again.
                        db.Database.ExecuteSqlCommand("DELETE FROM VPBoard WHERE VPID = @p0", vpID);
                        db.Database.ExecuteSqlCommand("UPDATE VPData SET UseCompensation = @p0, HeaderXML = @p1 WHERE VPID = @p2", vp.pxStructure.useCompensationFactorForBaseline, headerXml.ToString(), vpID);
                        result.IsOverride = true;
                    }
                    else
                    {
                        vpID = Guid.NewGuid().ToString();
                        db.Database.ExecuteSqlCommand("INSERT INTO VPData (VPID, ProductionRunID, StartBoardIndex, UseCompensation, HeaderXML) VALUES (@p0, @p1, @p2, @p3, @p4)",
                            vpID, runID, vp.startBoardIndexForContinuedVP, vp.pxStructure.useCompensationFactorForBaseline, headerXml.ToString());
                    }
                    // The run's time span is widened, never narrowed, because two-argument MIN and
                    // MAX are SQLite's scalar functions. For example, a run stored from 10:00 to
                    // 10:30 and a file from 09:50 to 10:20 leave 09:50 to 10:30; for a new run the
                    // values stay as inserted.
                    db.Database.ExecuteSqlCommand("UPDATE ProductionRun SET VPStartTime = MIN(VPStartTime, @p0), LastUpdatedTime = MAX(LastUpdatedTime, @p1) WHERE ProductionRunID = @p2",
                        vp.vpStartTime, vp.lastUpdatedTime, runID);

                    foreach (var board in vp.boardInfoList)
                    {
                        var boardXml = new StringWriter();
                        BoardSerializer.Serialize(boardXml, board);
                        // OR REPLACE makes a board that conflicts with a uniqueness constraint of
                        // VPBoard replace the stored row instead of failing the import.
                        db.Database.ExecuteSqlCommand("INSERT OR REPLACE INTO VPBoard (ProductionRunID, VPID, BoardIndex, Barcode, TimeBoardEnteredOven, HighestPWI, BoardXML) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                            runID, vpID, board.boardIndex, board.barcode, board.timeBoardEnteredOven, board.displayHighestPWI, boardXml.ToString());
                    }
                    foreach (var eventInfo in eventInfos)
                    {
                        // An event is inserted only if the run has no event with the same time,
                        // type and text, and IS lets a NULL text match. Overlapping or re-imported
                        // event files therefore add no duplicates, even within this list.
                        db.Database.ExecuteSqlCommand("INSERT INTO VPEvent (ProductionRunID, CurrentTime, EventType, EventText) SELECT @p0, @p1, @p2, @p3 WHERE NOT EXISTS " +
                            "(SELECT 1 FROM VPEvent WHERE ProductionRunID = @p0 AND CurrentTime = @p1 AND EventType = @p2 AND EventText IS @p3)",
                            runID, eventInfo.currentTime, eventInfo.eventType, eventInfo.eventText);
                    }
                    // The count covers every board of the run across all its files, not only this
                    // file's boards. COUNT always returns one row, so First finds one.
                    result.BoardTotalRecordCount = db.Database.SqlQuery<int>("SELECT COUNT(*) FROM VPBoard WHERE ProductionRunID = @p0", runID).First();
                    transaction.Commit();
                }
            }
            return result;
        }

        /// <summary>Whether this VP data file (its run on this lane and its start board index) is stored (IsDuplicatedProfile, with its run).</summary>
        public InsertdbReturnValue CheckExistVPData(VPDataHeaderInfo vp, int laneID)
        {
            var result = new InsertdbReturnValue();
            using (var db = new KICHUBDbContext())
            {
                // The join matches only runs that already hold a file starting at this board
                // index. The oven PC comes from the header info here, not from a ComputerInfor as
                // in AddVPData.
                var runID = db.Database.SqlQuery<string>("SELECT r.ProductionRunID FROM ProductionRun r JOIN VPData v ON v.ProductionRunID = r.ProductionRunID " +
                    "WHERE r.VPDataName = @p0 AND r.ProductName IS @p1 AND r.ComputerID IS @p2 AND r.LaneID = @p3 AND v.StartBoardIndex = @p4",
                    vp.vpDataName, vp.productName, vp.computerID, laneID, vp.startBoardIndexForContinuedVP).FirstOrDefault();
                if (runID != null)
                {
                    result.IsDuplicatedProfile = true;
                    result.ProductionRunID = Guid.Parse(runID);
                }
            }
            return result;
        }

        /// <summary>Whether this profile (same product, oven lane, name and start time) is stored (IsDuplicatedProfile, with its id).</summary>
        public InsertdbReturnValue CheckExistProfileData(ProfileHeaderInfo profile, int laneID)
        {
            var result = new InsertdbReturnValue();
            using (var db = new KICHUBDbContext())
            {
                // @p4 is the fifth argument, laneID, though it appears in the middle of the text.
                // The lane is matched by oven name and lane number as FindOrCreateOven does, but
                // nothing is created.
                var profileID = db.Database.SqlQuery<string>("SELECT p.ProfileID FROM ProfileHeader p JOIN Oven o ON o.OvenID = p.OvenID " +
                    "WHERE o.OvenName = @p0 AND o.LaneID = @p4 AND p.ProductName IS @p1 AND p.ProfileName IS @p2 AND p.StartTime = @p3",
                    profile.ovenName, profile.productName, profile.profileName, profile.startTime, laneID).FirstOrDefault();
                if (profileID != null)
                {
                    result.IsDuplicatedProfile = true;
                    result.ProfileHeaderId = Guid.Parse(profileID);
                }
            }
            return result;
        }
    }
}
