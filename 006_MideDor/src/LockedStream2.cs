/// <summary>
/// Pairs a stream with a lock object that callers can synchronize on.
/// </summary>
public class LockedStream2
{
    public System.IO.Stream BaseStream;

    public object SyncLock;

    public LockedStream2(System.IO.Stream stream)
    {
        BaseStream = stream;
        SyncLock = new object();
    }
}
