using System;
using System.Collections.Generic;
using System.Linq;
using GARDANIXDataStructure;

namespace GARDANIXDataBusiness.BusinessLogic
{
    /// <summary>The stored ovens: the Oven table of KICHUB.sql, one row per oven lane.</summary>
    public class GARDANIXOvenMachineManager : IDisposable
    {
        protected readonly KICHUBDbContext db = new KICHUBDbContext();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>Every stored oven lane, shown by the oven's name.</summary>
        public List<DashBoardOvens> GetOvenNameFromVPDataHeader()
        {
            return db.Database.SqlQuery<DashBoardOvens>("SELECT OvenID, ComputerID, OvenName, LaneID, OvenName AS OvenIDForDisplay FROM Oven ORDER BY OvenName, LaneID").ToList();
        }

        /// <summary>The boards of a production run after the given board index (all of them from 0), and its events.</summary>
        public SingleOvenLiveData GetSingleLiveDataDetail(Guid productionRunID, int fromBoardIndex = 0)
        {
            using (var vpDataManager = new KICVPDataManagers())
            {
                List<EventInfo> eventInfos;
                var run = vpDataManager.GetProductionRun(productionRunID, out eventInfos);
                return new SingleOvenLiveData
                {
                    ProductionRunID = productionRunID,
                    BoardInfos = run == null ? new List<BoardInfo>() : run.boardInfoList.Where(b => fromBoardIndex == 0 || b.boardIndex > fromBoardIndex).ToList(),
                    EventInfos = eventInfos ?? new List<EventInfo>()
                };
            }
        }

        /// <summary>The live data of the newest production run of that VP name on the oven; null when there is none.</summary>
        public SingleOvenLiveData GetSingleLiveDataDetail(string ovenIDForDisplay, string vpDataName)
        {
            var productionRunID = db.Database.SqlQuery<string>("SELECT r.ProductionRunID FROM ProductionRun r JOIN Oven o ON o.OvenID = r.OvenID " +
                "WHERE o.OvenName = @p0 AND r.VPDataName = @p1 ORDER BY r.VPStartTime DESC LIMIT 1", ovenIDForDisplay, vpDataName).FirstOrDefault();
            return productionRunID == null ? null : GetSingleLiveDataDetail(new Guid(productionRunID));
        }

        /// <summary>The stored ovens that hold profiles or production runs, by name.</summary>
        public IEnumerable<OvenDataManagement> GetOvenDataManagements()
        {
            return db.Database.SqlQuery<OvenDataManagement>("SELECT OvenID, OvenName FROM Oven o WHERE EXISTS (SELECT 1 FROM ProfileHeader p WHERE p.OvenID = o.OvenID) " +
                "OR EXISTS (SELECT 1 FROM ProductionRun r WHERE r.OvenID = o.OvenID) ORDER BY OvenName, LaneID").ToList();
        }

        /// <summary>Deletes the profiles and the production runs (VP data, boards and events) of the ovens.</summary>
        public void DeleteDatasOfOvens(List<string> ovenIDs)
        {
            using (var transaction = db.Database.BeginTransaction())
            {
                foreach (var ovenID in ovenIDs)
                {
                    foreach (var table in new[] { "VPEvent", "VPBoard", "VPData" })
                    {
                        db.Database.ExecuteSqlCommand("DELETE FROM " + table + " WHERE ProductionRunID IN (SELECT ProductionRunID FROM ProductionRun WHERE OvenID = @p0)", ovenID);
                    }
                    db.Database.ExecuteSqlCommand("DELETE FROM ProductionRun WHERE OvenID = @p0", ovenID);
                    db.Database.ExecuteSqlCommand("DELETE FROM ProfileData WHERE ProfileID IN (SELECT ProfileID FROM ProfileHeader WHERE OvenID = @p0)", ovenID);
                    db.Database.ExecuteSqlCommand("DELETE FROM ProfileHeader WHERE OvenID = @p0", ovenID);
                }
                transaction.Commit();
            }
        }
    }
}
