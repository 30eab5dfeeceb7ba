using Gardalor.Archiving;
using Gardalor.Config;

/// <summary>
/// Gives the client's parts archive events readers and the configuration they read (ClientNetworkSystemFabric).
/// </summary>
public interface IClientNetworkSystemFabric
{
    IArchiveEventsReader CreateArchiveEventsReader();

    CommonConfig GetCommonConfig();
}
