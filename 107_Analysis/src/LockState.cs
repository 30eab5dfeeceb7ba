/// <summary>
/// Pairs a readiness flag, initially false, with a dedicated lock object.
/// </summary>
public class LockState
{
    public LockState()
    {
        IsReady = false;
        SyncRoot = new object();
    }
    public bool IsReady;
    public object SyncRoot;
}
