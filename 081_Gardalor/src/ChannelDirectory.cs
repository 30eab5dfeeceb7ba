/// <summary>
/// What the multicast parts take from the server's machine: its network adapters (through the network adapter
/// service) and the stack size their worker threads run with.
/// </summary>
public class ChannelDirectory
{
    /// <summary>1 MB, the stack a sender's worker thread is given.</summary>
    private const int ThreadStackSize = 1024 * 1024;

    private static readonly ChannelDirectory Instance = new ChannelDirectory();

    private readonly INetworkAdapterService _localHost = new NetworkAdapterService();

    public static ChannelDirectory GetInstance()
    {
        return Instance;
    }

    /// <summary>The stack size of a multicast sender's thread.</summary>
    public static int GetIdleSleep()
    {
        return ThreadStackSize;
    }

    /// <summary>The adapters of this machine.</summary>
    public INetworkAdapterService GetLocalHost()
    {
        return _localHost;
    }
}
