namespace GARDANIXDataStructure
{
    /// <summary>What an import did to the oven of its data (InsertdbReturnValue.OvenCreatedResult).</summary>
    public enum OvenOperationResult
    {
        IS_CREATED_SUCCESSFULLY = 1
    }
}
