using System;
using System.Linq;
using System.Threading.Tasks;
using GARDANIXDataBusiness;
using GARDANIXDataBusiness.BusinessLogic;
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
        /// The oven's current recipe: the zone setpoints and conveyor speed of the baseline profile of the last VP data file
        /// of its most recent run, named by the base oven recipe of its process window; null when the oven has no run.
        /// </summary>
        public Task<Recipe> GetRecipe(string ovenName)
        {
            var vpID = db.Database.SqlQuery<string>("SELECT v.VPID FROM VPData v JOIN ProductionRun r ON r.ProductionRunID = v.ProductionRunID JOIN Oven o ON o.OvenID = r.OvenID " +
                "WHERE o.OvenName = @p0 ORDER BY r.VPStartTime DESC, v.StartBoardIndex DESC LIMIT 1", ovenName).FirstOrDefault();
            if (vpID == null)
            {
                return Task.FromResult<Recipe>(null);
            }
            CMainProfileStructure baseline;
            using (var manager = new KICVPDataManagers())
            {
                baseline = (CMainProfileStructure)manager.GetVPDataForProductionRunByVPID(null, vpID, 0).pxStructure;
            }
            return Task.FromResult(new Recipe
            {
                RecipeName = baseline.processWindowSpecs == null ? null : baseline.processWindowSpecs.baseOvenRecipe,
                NumberOfZone = baseline.numberOfZone,
                ConveyorSpeed = baseline.originalConveyorSpeed,
                TopSetpoint = ToBytes(baseline.zoneSetpointsTop),
                BottomSetpoint = ToBytes(baseline.zoneSetpointsBottom)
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
