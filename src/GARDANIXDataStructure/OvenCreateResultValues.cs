namespace GARDANIXDataStructure
{
    /// <summary>InsertdbReturnValue.OvenCreatedResult: 1 when the import created the oven.</summary>
    public enum OvenCreateResultValues
    {
        RETURN_OVEN_ENTITY_CHANGED = 1
    }
}
