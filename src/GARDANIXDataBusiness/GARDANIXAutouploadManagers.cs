using System;
using System.Collections.Generic;
using System.Linq;
using GARDANIXDataStructure;

namespace GARDANIXDataBusiness.BusinessLogic
{
    /// <summary>The uploader locations: the ComputerInfor table of KICHUB.sql, one row per computer.</summary>
    public class GARDANIXAutouploadManagers : IDisposable
    {
        protected readonly KICHUBDbContext db = new KICHUBDbContext();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>Every known location, the first connected first.</summary>
        public List<ComputerInfor> GetAllComputer()
        {
            return db.Database.SqlQuery<ComputerInfor>("SELECT ComputerID, ComputerName, IsMapPing, TimeConnect, LastTimeConnect, NumberOfLicence, CurrentOvenInfo " +
                "FROM ComputerInfor ORDER BY TimeConnect, ComputerID").ToList();
        }

        /// <summary>
        /// Stores the location: a new one is added (its times now when they are not given); for a known one only what is given
        /// (not null, times not default) is changed.
        /// </summary>
        public bool UpdateComputerName(ComputerInfor info)
        {
            object timeConnect = info.TimeConnect == default(DateTime) ? (object)null : info.TimeConnect;
            object lastTimeConnect = info.LastTimeConnect == default(DateTime) ? (object)null : info.LastTimeConnect;
            if (db.Database.SqlQuery<int>("SELECT COUNT(*) FROM ComputerInfor WHERE ComputerID = @p0", info.ComputerID).First() > 0)
            {
                return db.Database.ExecuteSqlCommand("UPDATE ComputerInfor SET ComputerName = COALESCE(@p1, ComputerName), IsMapPing = COALESCE(@p2, IsMapPing), " +
                    "TimeConnect = COALESCE(@p3, TimeConnect), LastTimeConnect = COALESCE(@p4, LastTimeConnect), NumberOfLicence = COALESCE(@p5, NumberOfLicence), " +
                    "CurrentOvenInfo = COALESCE(@p6, CurrentOvenInfo) WHERE ComputerID = @p0",
                    info.ComputerID, info.ComputerName, info.IsMapPing, timeConnect, lastTimeConnect, info.NumberOfLicence, info.CurrentOvenInfo) > 0;
            }
            var now = DateTime.Now;
            return db.Database.ExecuteSqlCommand("INSERT INTO ComputerInfor (ComputerID, ComputerName, IsMapPing, TimeConnect, LastTimeConnect, NumberOfLicence, CurrentOvenInfo) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                info.ComputerID, info.ComputerName, info.IsMapPing, timeConnect ?? now, lastTimeConnect ?? now, info.NumberOfLicence, info.CurrentOvenInfo) > 0;
        }
    }
}
