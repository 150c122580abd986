namespace GARDANIXDataStructure.SPC
{
    /// <summary>The control limits of one spec on the SPC charts, as percent changes.</summary>
    public class SPCSpecSetting
    {
        public string SpecName { get; set; }
        public string SpecShortName { get; set; }
        public int SpecType { get; set; }
        public int SpecTypeIndex { get; set; }
        public string XBARLCL { get; set; }
        public string XBARUCL { get; set; }
        public string RANGELCL { get; set; }
        public string RANGEUCL { get; set; }
        public string SIGMALCL { get; set; }
        public string SIGMAUCL { get; set; }
    }
}
