namespace MigrationData.Migration
{
    /// <summary>Stores imported profiles and VP data in the KICHUB database.</summary>
    public class MigrateManager
    {
    }
}
