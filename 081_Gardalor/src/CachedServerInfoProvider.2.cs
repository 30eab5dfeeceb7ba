/*
 * Wraps another IMobilePushDeviceAccessor: GetServerInfoEx passes straight through, while
 * GetServerInfo keeps the last result and fetches a new one only when TimeHelper.GetPeriodSince
 * returns true for the 10000 ms period or nothing is cached yet.
 */
using Gardalor.ClientServer;

public class CachedServerInfoProvider : IMobilePushDeviceAccessor
{
  private const int FreezeTimeoutMs = 10000;

  private readonly IMobilePushDeviceAccessor _deviceAccessor;
  private ServerInfo _freezedServerInfo;
  private int _serverInfoFreezTs;

  public CachedServerInfoProvider(IMobilePushDeviceAccessor deviceAccessor)
  {
    _deviceAccessor = deviceAccessor;
  }
  
  public ServerInfoEx GetServerInfoEx(string serverId)
  {
    return _deviceAccessor.GetServerInfoEx(serverId);
  }

  public ServerInfo GetServerInfo()
  {
    if (TimeHelper.GetPeriodSince(ref _serverInfoFreezTs, FreezeTimeoutMs)
        || _freezedServerInfo == null)
    {
      _freezedServerInfo = _deviceAccessor.GetServerInfo();
    }
    return _freezedServerInfo;
  }
}
