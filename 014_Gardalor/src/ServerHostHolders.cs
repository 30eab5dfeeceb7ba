/// <summary>
/// Kept by the server host for its client sessions (Server.cs); the host calls no member of it.
/// </summary>
public class SessionTracker
{
}

/// <summary>
/// Kept by the server host for the remote servers it works with (ServerHost.11); the host calls no member of it.
/// </summary>
public class RemoteServerManager
{
}
