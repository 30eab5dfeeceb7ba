/// <summary>
/// An auxiliary service of the server, registered by a module: the server starts (or, in Server.2's start,
/// stops) every one the registry holds and logs it by its description.
/// </summary>
public interface ConnectionHandler
{
    void Start();

    void Stop();

    string GetDescription();
}

/// <summary>A task the server runs once on its start (an archive's start-up task).</summary>
public interface IStartupTask
{
    void Run();
}

/// <summary>Work the server runs when its maintenance comes round.</summary>
public interface ScheduledWork
{
    void Run();
}

/// <summary>A part the server stops when it shuts down.</summary>
public interface ShutdownTask
{
    void Stop();
}

/// <summary>
/// An application the hosting framework runs (the monitoring server's builder is one), as the server
/// is handed it in HandleCoreEvent.
/// </summary>
public interface ComponentBuilder : IChannelEvents
{
}

/// <summary>
/// The roles the server's parts are handed to each other under without a member being called through
/// them: the licence configuration source the channel monitor and the archive task take, the watcher
/// the device issue notifiers take, and the server's component and connection manager fields. ConnectionSource is the
/// archive frames receiver fabric ServerHost.9 hands the stream server (RtspServerHost).
/// </summary>
public interface ConnectionSource : ArchiveFramesReceiverFabric
{
}

public interface ConfigWatcher
{
}

public interface ServerComponent
{
}

public interface ConnectionManager
{
    /// <summary>A frame another server sent over the web socket for the camera <paramref name="recipient"/>.</summary>
    void ApplyConnectionDataReceived(System.Guid recipient, Gardalor.Frames.RawFrame frame);
}

/// <summary>
/// The service SingleServerConfigModule binds for the server's process-wide switches; nothing in the
/// build resolves it.
/// </summary>
public interface ServiceContract
{
}

public class ServiceImplementation : ServiceContract
{
}
