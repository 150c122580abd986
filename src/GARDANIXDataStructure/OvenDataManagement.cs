namespace GARDANIXDataStructure
{
    /// <summary>A stored oven that holds profiles or production runs, as the oven data management lists it.</summary>
    public class OvenDataManagement
    {
        public string OvenID { get; set; }
        public string OvenName { get; set; }
    }
}
