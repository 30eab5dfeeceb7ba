/*
 * Wraps another IServerStatistics and caches its ServerInfo, so repeated GetServerInfo calls reuse
 * one snapshot until a timeout elapses. GetServerInfoEx is never cached and always goes straight
 * to the wrapped provider.
 */
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Gardalor.Tools;

public class CachedServerInfoProvider: IServerStatistics
{
    /// <summary>
    /// Passed to TimeoutHelper.ManageTimeout as the refresh interval of 10000 ms together with the
    /// countdown field below.
    /// </summary>
    private const int _firstRequestUpdateIntervalMs = 10000; // таймаут для первого запроса

    private readonly IServerStatistics _serverStatisticsProvider;

    private ServerInfo? _currentServerStatistics;

    private int _updateServerStatisticsTimeoutMs;

    public CachedServerInfoProvider(IServerStatistics serverStatistics)
        => _serverStatisticsProvider = serverStatistics;

    public ServerInfoEx GetServerInfoEx(string configHash) => _serverStatisticsProvider.GetServerInfoEx(configHash);

    public ServerInfo GetServerInfo()
    {
        //Статистика собирается редко: при первом запросе, и после того как прошло время обновления статистики
        if (TimeoutHelper.ManageTimeout(ref _updateServerStatisticsTimeoutMs, _firstRequestUpdateIntervalMs) || _currentServerStatistics == null)
        {
            _currentServerStatistics = _serverStatisticsProvider.GetServerInfo();
        }

        return _currentServerStatistics;
    }
}
