using System;
using GARDANIX.Web.Models.DataClasses;
using GARDANIXDataBusiness.BusinessLogic;

namespace GARDANIX.Web.Models.Business
{
    public class AdminToolModel : IDisposable
    {
        public UpgradeDBStatusForUI UpgradeDatabase(bool isUpgradingDatabase)
        {
            var status = new UpgradeDBStatusForUI { IsUpgradingDatabase = isUpgradingDatabase, StartTime = DateTime.Now.ToString() };
            using (var manager = new GARDANIXDatabaseManagers())
            {
                manager.CreateOrUpgradeDatabase();
            }
            status.UpgradeSteps = "Database version " + GARDANIXDatabaseManagers.CURRENT_DATABASE_VERSION;
            status.UpgradePercent = 100;
            status.EndTime = DateTime.Now.ToString();
            return status;
        }

        public void Dispose()
        {
        }
    }
}
