namespace MigrationData.Config
{
    /// <summary>The factory and oven a migration of profile data is recorded for.</summary>
    public class InputData
    {
        public string FactoryName { get; set; }

        public string OvenManufacturerName { get; set; }

        public string ModelName { get; set; }

        public string OvenSerialNumber { get; set; }
    }
}
