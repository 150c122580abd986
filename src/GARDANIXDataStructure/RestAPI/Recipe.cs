namespace GARDANIXDataStructure.RestAPI
{
    /// <summary>An oven recipe: its conveyor speed and the zone setpoints, each packed as a float array.</summary>
    public class Recipe
    {
        public string RecipeName { get; set; }
        public int NumberOfZone { get; set; }
        public double ConveyorSpeed { get; set; }
        public byte[] TopSetpoint { get; set; }
        public byte[] BottomSetpoint { get; set; }
    }
}
