/*
 * Keeps the last CommonConfig read through an ISingleServerConfigReader and reuses it until the
 * cache interval runs out, so callers sharing one instance avoid rereading it on each call.
 * GetConfig and Dispose take the same lock, so a reload and a drop never interleave. The static
 * MonitoringEnableOnServer decides from a loaded config whether monitoring applies to this server.
 */
using System;
using System.Linq;
using Gardalor.Config;
using Gardalor.ConfigProviding;

internal class ConfigCache : IDisposable
{
    private readonly ISingleServerConfigReader _singleServerConfigReader;

    private readonly int _cacheIntervalMs;

    private int _lastTimeMs;

    private CommonConfig _lastConfig;

    private readonly object _lockObj = new object();

    public ConfigCache(ISingleServerConfigReader singleServerConfig, int cacheIntervalMs)
    {
        this._singleServerConfigReader = singleServerConfig;
        this._cacheIntervalMs = cacheIntervalMs;
    }

    public CommonConfig GetConfig()
    {
        lock (this._lockObj)
        {
            // A null result also counts as missing, so after a failed read each call tries the
            // reader again instead of keeping null for the whole interval.
            if (this._lastConfig == null || TimeoutChecks.IsTimedOut(this._lastTimeMs, this._cacheIntervalMs))
            {
                SingleServerConfig conf = this._singleServerConfigReader.TryGetSingleServerConfig();
                this._lastConfig = conf?.Config;
                // TickCount is in milliseconds, like _cacheIntervalMs, and it is stored even when
                // the read returned nothing.
                this._lastTimeMs = Environment.TickCount;
            }

            return this._lastConfig;
        }
    }

    /// <summary>
    /// Drops the configuration held, so nothing keeps it once the server lets the cache go (a later GetConfig
    /// loads it again).
    /// </summary>
    public void Dispose()
    {
        lock (this._lockObj)
        {
            this._lastConfig = null;
        }
    }

    public static bool MonitoringEnableOnServer(CommonConfig config)
    {
        if (config == null)
        {
            return false;
        }

        if (!config.MonitoringInfo.MonitoringIsEnabled)
        {
            return false;
        }

        SecServer server = config.Servers.FirstOrDefault();
        if (server == null)
        {
            return false;
        }

        if (!config.MonitoringInfo.ServerForMonitoring.Contains(server.Id))
        {
            return false;
        }

        return true;
    }
}
