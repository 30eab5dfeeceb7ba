/// <summary>
/// Service contract that maps an integer index to a license replication provider.
/// </summary>
public interface IChannelLocator : Gardalor.IService
{
    ILicenseReplicationProvider FindChannel(int index);
}
