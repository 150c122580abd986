/*
 * Lists one oven's distinct product names across its stored profiles and production runs, each
 * paired with the ID derived from the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure.SPC;

namespace GARDANIXDatabaseModels.DataAccessBusiness
{
    /// <summary>The ovens and the products made on them, from the stored profiles and production runs.</summary>
    public class DaOvenMachineManager : GARDANIXOvenMachineManager
    {
        public Task<List<ProductDataHeaderInfor>> GetProductDataHeaderInforByOvenID(Guid ovenID)
        {
            // UNION drops duplicates across both tables and ORDER BY 1 sorts by name; the Guid is
            // passed in its lowercase hyphenated ToString() form.
            var names = db.Database.SqlQuery<string>(
                "SELECT ProductName FROM ProfileHeader WHERE OvenID = @p0 AND ProductName IS NOT NULL UNION " +
                "SELECT ProductName FROM ProductionRun WHERE OvenID = @p0 AND ProductName IS NOT NULL ORDER BY 1", ovenID.ToString()).ToList();
            // The work runs synchronously; the Task is already complete when returned.
            return Task.FromResult(names.Select(n => new ProductDataHeaderInfor { ProductID = ProductDataHeaderInfor.ProductIDOf(n), ProductName = n }).ToList());
        }
    }
}
