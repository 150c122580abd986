namespace GARDANIXDataStructure
{
    /// <summary>The sections of a process window (the index into processSpecTCForSections).</summary>
    public enum SectionType
    {
        ZONES = 0
    }
}
