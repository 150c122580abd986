/*
 * Entity Framework context whose only member passes the given connection string straight to
 * DbContext's constructor.
 */
using System;
using System.Web;
using System.Data.Entity;
using GARDANIXUtility;

namespace GARDANIX.Web.Models.DataClasses
{
    public class DBSearchFilter : DbContext
    {
        public DBSearchFilter(String connectionString)
            : base(connectionString)
        {
        }
    }
}
