/// <summary>
/// Groups a system request with flags for waiting on or skipping its response.
/// </summary>
public class SendParams
{
    public SyncData.SystemRequest request;
    public bool waitForResponse;
    public bool skipResponse;
}
