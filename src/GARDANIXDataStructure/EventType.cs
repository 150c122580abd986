namespace GARDANIXDataStructure
{
    /// <summary>The event types of a production run's event list, as the oven PC numbers them.</summary>
    public enum EventType
    {
        VP_STARTED = 0
    }
}
