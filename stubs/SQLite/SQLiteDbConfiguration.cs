// Replacement for SQL Server: the code-based EF6 configuration that runs GardanixContext on SQLite
// (System.Data.SQLite and its EF6 provider), named in Web.config as the entityFramework codeConfigurationType.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace GARDANIX.Stubs.SQLite
{
    public class SQLiteDbConfiguration : DbConfiguration
    {
        public SQLiteDbConfiguration()
        {
            var services = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            SetProviderFactoryResolver(new FactoryResolver());
            SetDefaultConnectionFactory(new ConnectionFactory());
            SetMigrationSqlGenerator("System.Data.SQLite", () => new SQLiteMigrationSqlGenerator());
            SetMigrationSqlGenerator("System.Data.SQLite.EF6", () => new SQLiteMigrationSqlGenerator());
        }

        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? (DbProviderFactory)SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }

        private class ConnectionFactory : IDbConnectionFactory
        {
            public DbConnection CreateConnection(string nameOrConnectionString)
            {
                // The argument is always used as a SQLite connection string, whereas EF6's default
                // SqlConnectionFactory turns a bare name without '=' into a SQL Server database
                // name.
                return new SQLiteConnection(nameOrConnectionString);
            }
        }
    }
}
