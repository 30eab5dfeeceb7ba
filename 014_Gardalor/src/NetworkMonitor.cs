using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The decoding server as the server host opens it for its own channels (097's ServerLauncher,
/// RawFrameProviderService): OpenStorageSession starts a decoding server that takes the raw frames of the host's
/// channels through the finder; the session it returns runs that server until disposed.
/// </summary>
internal class NetworkMonitor
{
    private readonly ServerLauncher _launcher;

    public NetworkMonitor(ServerLauncher launcher)
    {
        if (launcher == null)
            throw new ArgumentNullException("launcher");
        _launcher = launcher;
    }

    public EventDispatcher OpenStorageSession(FrameProviderFinderBase finder)
    {
        return new EventDispatcher(_launcher.CreateProvider(finder));
    }
}

/// <summary>
/// A decoding server the host opened for its channels (NetworkMonitor.OpenStorageSession); disposing the session
/// stops the server.
/// </summary>
internal sealed class EventDispatcher : IDisposable
{
    private readonly IFrameProvider _frameProvider;

    internal EventDispatcher(IFrameProvider frameProvider)
    {
        _frameProvider = frameProvider;
    }

    public void Dispose()
    {
        _frameProvider.Dispose();
    }
}
