/// <summary>
/// The roles ServerHost is handed out under: as the host its log and status entries are written for
/// (IConfigHost), as the subscriber of the server's channel configuration (IChannelConfigSource), and as the
/// server's lifecycle, configuration, archive configuration and status-log sources. Their users call no
/// member through them.
/// </summary>
public interface IConfigHost
{
}

public interface IServerLifecycle
{
}

public interface IServerConfigSource
{
}

public interface IChannelConfigSource
{
}

public interface IArchiveConfigSource
{
}

public interface IStatusLogger
{
}
