/*
 * Gives each channel the largest archive hole, in days, used for deepness calculation, and
 * re-reads the shared config at most about once a minute. A channel that is not found, is
 * disabled, or has archiving off gets double.MaxValue; any other gets the single value from the
 * archive config.
 */
using System;
using Gardalor.Archiving;
using Gardalor.Config;

public class ArchiveHoleSizeProvider : IDeepnessCalculator
{
    private readonly ICommonConfigReader _commonConfigReader;
    private readonly ArchiveConfig _archiveConfig;
    private CommonConfig _commonConfig;

    /// <summary>
    /// Время последнего считывания конфига.
    /// </summary>
    private int _lastCheckConfig;

    /// <summary>
    /// Период, с которым перечитывается конфиг.
    /// </summary>
    private int _cacheTimeForSegments = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

    public ArchiveHoleSizeProvider(ICommonConfigReader commonConfigReader, ArchiveConfig archiveConfig)
    {
        _commonConfigReader = commonConfigReader;
        _archiveConfig = archiveConfig;
        _commonConfig = _commonConfigReader.GetCommonConfig();
    }

    public double GetArchiveMaxHoleSizeForDeepnessCalculationInDays(Guid id)
    {
        RefreshConfigIfNeeded();

        var channelsConfig = _commonConfig.ChannelsConfig;
        if (!channelsConfig.HasSecChannel(id))
            return double.MaxValue;

        var description = channelsConfig.GetChannel(id);
        if (description.IsDisabled || !description.ArchiveEnabled)
            return double.MaxValue;

        return _archiveConfig.ArchiveMaxHoleSizeForDeepnessCalculationInDays;
    }

    private void RefreshConfigIfNeeded()
    {
        // Both values are in milliseconds (the period is 60000), so within a minute of the last
        // read the cached config is reused.
        if (!TimeoutChecks.IsTimedOut(_lastCheckConfig, _cacheTimeForSegments))
            return;

        // The tick count is stored before the read, so the next minute is timed from the start of
        // this refresh.
        _lastCheckConfig = Environment.TickCount;
        _commonConfig = _commonConfigReader.GetCommonConfig();
    }
}
