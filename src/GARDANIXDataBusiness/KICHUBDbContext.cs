using System.Data.Entity;
using System.IO;
using System.Reflection;

namespace GARDANIXDataBusiness
{
    /// <summary>
    /// The KICHUB tables, kept in the application's SQLite database ("GardanixContext") and reached with SQL.
    /// </summary>
    public class KICHUBDbContext : DbContext
    {
        static KICHUBDbContext()
        {
            Database.SetInitializer<KICHUBDbContext>(null);
        }

        public KICHUBDbContext() : base("name=GardanixContext")
        {
        }

        /// <summary>The script that creates the KICHUB tables that are missing.</summary>
        public static string SchemaScript()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GARDANIXDataBusiness.KICHUB.sql"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
