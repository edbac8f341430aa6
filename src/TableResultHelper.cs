public static class TableResultHelper
{
    /// <summary>
    /// Data is in hand: read from the cache, from the network, or loaded before.
    /// </summary>
    public static bool IsSuccess(TableResult result)
    {
        return result == TableResult.SuccessLocal
            || result == TableResult.SuccessRemote
            || result == TableResult.AlreadyLoaded;
    }
}
