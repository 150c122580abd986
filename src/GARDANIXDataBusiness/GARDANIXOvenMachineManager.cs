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
    }
}
