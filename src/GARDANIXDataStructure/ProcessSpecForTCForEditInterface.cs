namespace GARDANIXDataStructure
{
    /// <summary>The specs of one TC as an editor changes them.</summary>
    public interface ProcessSpecForTCForEditInterface
    {
    }
}
