namespace GARDANIXDataStructure
{
    /// <summary>The fixture spec of a process window.</summary>
    public interface FixtureSpecInterface
    {
    }
}
