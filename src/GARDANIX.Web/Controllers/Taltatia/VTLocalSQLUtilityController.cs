using GARDANIXDataBusiness.BusinessLogic;

namespace GARDANIX.Web.Controllers.Taltatia
{
    /// <summary>The installer's database operations on the local database.</summary>
    public class VTLocalSQLUtilityController : BaseApiController
    {
        /// <summary>Creates the KICHUB (O2) database: its tables, at the current version; answers OK_TEXT.</summary>
        protected void _CreateO2Database()
        {
            using (var manager = new GARDANIXDatabaseManagers())
            {
                manager.CreateOrUpgradeDatabase();
            }
            returnObject = OK_TEXT;
        }
    }
}
