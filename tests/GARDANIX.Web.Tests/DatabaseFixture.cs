using System;
using System.IO;
using Xunit;

namespace GARDANIX.Web.Tests
{
    /// <summary>A new database in a temporary folder, created and seeded, and the settings loaded, as the site does at start.</summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            var folder = Path.Combine(Path.GetTempPath(), "gardanix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Set before any connection is built, as |DataDirectory| in connection strings is
            // resolved from this AppDomain value.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            WebApiApplication.LoadGlobalSettings();
            WebApiApplication.InitializeDatabase();
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
