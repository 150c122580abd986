using System;
using System.Linq;
using System.Threading.Tasks;
using GARDANIXDataBusiness;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXDataStructure.RestAPI;
using GARDANIXPredictionCrossPlatform;

namespace GARDANIXDatabaseModels.DataAccessBusiness
{
    /// <summary>
    /// The MES queries on the stored production runs (KICHUB.sql). An oven is named by its OvenName; times are Unix seconds (UTC).
    /// </summary>
    public class KICMESRestAPI : IDaMESRestAPI
    {
        protected readonly KICHUBDbContext db = new KICHUBDbContext();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// The oven's current recipe: the zone setpoints and conveyor speed of its most recent profile or VP baseline profile
        /// (the last VP data file of a run), named by the base oven recipe of its process window; null when the oven has neither.
        /// </summary>
        public Task<Recipe> GetRecipe(string ovenName)
        {
            var latest = db.Database.SqlQuery<LatestRow>("SELECT ID, IsProfile FROM (SELECT v.VPID AS ID, 0 AS IsProfile, r.VPStartTime AS Time, v.StartBoardIndex AS Part FROM VPData v " +
                "JOIN ProductionRun r ON r.ProductionRunID = v.ProductionRunID JOIN Oven o ON o.OvenID = r.OvenID WHERE o.OvenName = @p0 UNION ALL SELECT h.ProfileID, 1, h.StartTime, 0 " +
                "FROM ProfileHeader h JOIN Oven o ON o.OvenID = h.OvenID WHERE o.OvenName = @p0) ORDER BY Time DESC, Part DESC LIMIT 1", ovenName).FirstOrDefault();
            if (latest == null)
            {
                return Task.FromResult<Recipe>(null);
            }
            MainProfileInterface profile = null;
            if (latest.IsProfile == 1)
            {
                using (var manager = new GARDANIXProfileManagers())
                {
                    manager.GetMainProfile(Guid.Parse(latest.ID), ref profile);
                }
            }
            else
            {
                using (var manager = new KICVPDataManagers())
                {
                    profile = manager.GetVPDataForProductionRunByVPID(null, latest.ID, 0).pxStructure;
                }
            }
            var px = (CMainProfileStructure)profile;
            return Task.FromResult(new Recipe
            {
                RecipeName = px.processWindowSpecs == null ? null : px.processWindowSpecs.baseOvenRecipe,
                NumberOfZone = px.numberOfZone,
                ConveyorSpeed = px.originalConveyorSpeed,
                TopSetpoint = ToBytes(px.zoneSetpointsTop),
                BottomSetpoint = ToBytes(px.zoneSetpointsBottom)
            });
        }

        /// <summary>The last board of the product that entered the oven at or before that time; null when there is none.</summary>
        public Task<PWIOfBoard> GetPWIOfBoard(string productName, string ovenName, long boardEnteredEpochSecs)
        {
            var board = db.Database.SqlQuery<BoardRow>("SELECT r.ProductName, o.OvenName, b.Barcode, b.HighestPWI, b.TimeBoardEnteredOven, b.VPID, b.BoardIndex FROM VPBoard b " +
                "JOIN ProductionRun r ON r.ProductionRunID = b.ProductionRunID JOIN Oven o ON o.OvenID = r.OvenID WHERE r.ProductName = @p0 AND o.OvenName = @p1 AND b.TimeBoardEnteredOven <= @p2 " +
                "ORDER BY b.TimeBoardEnteredOven DESC, b.BoardIndex DESC LIMIT 1", productName, ovenName, boardEnteredEpochSecs).FirstOrDefault();
            return Task.FromResult(board == null ? null : new PWIOfBoard
            {
                Product = board.ProductName,
                OvenID = board.OvenName,
                Barcode = board.Barcode,
                PWI = (float)board.HighestPWI,
                TimeBoardEnteredOven = board.TimeBoardEnteredOven,
                VPID = Guid.Parse(board.VPID),
                BoardIndex = (int)board.BoardIndex
            });
        }

        private static byte[] ToBytes(float[] values)
        {
            var bytes = new byte[(values ?? new float[0]).Length * sizeof(float)];
            if (values != null)
            {
                Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            }
            return bytes;
        }

        private class LatestRow
        {
            public string ID { get; set; }
            public long IsProfile { get; set; }
        }

        private class BoardRow
        {
            public string ProductName { get; set; }
            public string OvenName { get; set; }
            public string Barcode { get; set; }
            public double HighestPWI { get; set; }
            public long TimeBoardEnteredOven { get; set; }
            public string VPID { get; set; }
            public long BoardIndex { get; set; }
        }
    }
}
