using System;
using System.Threading;
using Gardalor.Config;

/// <summary>
/// The client library's process-wide settings and helpers: which side it runs on, the sync contexts its parts post
/// to, the server that serves an object, and the thread and time helpers its workers use.
/// </summary>
public class SecurityConfig
{
    private static readonly SecurityConfig Instance = new SecurityConfig();
    private readonly UiContextProvider _uiContextProvider = new UiContextProvider();

    private SecurityConfig()
    {
        // By default an object (a channel) is served by the server its bindings name in the info channels'
        // configuration.
        ServerForChannelResolver = objectId =>
        {
            CommonConfig config = InfoChannel.Config;
            ChannelBindings bindings;
            if (config == null || config.ChannelsBindings == null || !config.ChannelsBindings.TryGetValue(objectId, out bindings))
                return null;
            return config.GetServer(bindings.ServerId);
        };
    }

    /// <summary>True where the library runs inside a server (a server's info channel to another server).</summary>
    public static bool IsServerSide { get; set; }

    /// <summary>
    /// True where the library runs in the archive player: no user signs in, the archive is read as the super user
    /// (SuperUserConfig).
    /// </summary>
    public static bool IsPlayerMode { get; set; }

    /// <summary>The super user the archive player reads the archive as.</summary>
    public static SuperUserConfig SuperUserConfig { get; set; }

    /// <summary>Which server serves an object (a channel); null when none does.</summary>
    public static SecurityConfig ServerResolver => Instance;

    public Func<Guid, SecServer> ServerForChannelResolver { get; set; }

    public static SecurityConfig GetInstance()
    {
        return Instance;
    }

    public UiContextProvider GetUiContextProvider()
    {
        return _uiContextProvider;
    }

    /// <summary>The stack size of the client's own worker threads: 100 KB, as the product's other components give theirs.</summary>
    public static int GetThreadStackSize()
    {
        return 100 * 1024;
    }

    public static void Sleep(int milliseconds)
    {
        Thread.Sleep(milliseconds);
    }

    public static void AbortThread(Thread thread)
    {
        if (thread != null && thread.IsAlive)
            thread.Abort();
    }
}

/// <summary>
/// The super user's sign-in (its name and password hash) as the archive player holds it (SecurityConfig).
/// </summary>
public class SuperUserConfig
{
    public User SuperUser { get; set; }
}
