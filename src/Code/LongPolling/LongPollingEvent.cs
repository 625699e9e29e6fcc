namespace MVCMongo.Code.LongPolling
{
    /// <summary>
    /// An event that a long-polling client waits for.
    /// </summary>
    public class LongPollingEvent
    {
    }
}
