namespace KICARMViewerDll.LiveOvenManager
{
    /// <summary>The production run (virtual profile) an oven lane is producing.</summary>
    public class ProductionRun
    {
        public string productionRunID { get; set; }
        public string vpDataName { get; set; }
    }
}
