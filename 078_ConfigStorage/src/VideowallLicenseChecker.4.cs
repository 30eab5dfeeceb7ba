/*
 * Decides whether the videowall may be used. UpdateVideowallLicense recomputes a cached flag from
 * a config, and IsVideowallAllowed returns that flag, but only after a grace period counted from
 * construction. Past that period, an unlicensed state is logged on every call: as an error
 * normally, or as debug on the server logger in trial mode.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Gardalor.Config;

internal class VideowallLicenseChecker
{
    private readonly ILicenseStatus licenseStatus;
    
    private const int LicenseCheckDelayMs = 300000;
    
    private bool isVideowallLicensed;
    private readonly Stopwatch stopwatch;
    public VideowallLicenseChecker(ILicenseStatus status)
    {
        licenseStatus = status;
        isVideowallLicensed = false;
        stopwatch = Stopwatch.StartNew();
    }
    public void UpdateVideowallLicense(CommonConfig config)
    {
        if (config == null)
        {
            throw new ArgumentNullException("config");
        }
        // True if any server has license params with videowall enabled; servers with null params
        // count as not enabled, and an empty server list gives false.
        isVideowallLicensed = config.Servers.Any((server) => server.LicParams != null && server.LicParams.VideowallEnabled);
    }
    public bool IsVideowallAllowed()
    {
        // 300000 ms is five minutes; until then every call returns true without reading the flag,
        // even before UpdateVideowallLicense has run.
        if (stopwatch.ElapsedMilliseconds < 300000L)
        {
            return true;
        }
        if (!isVideowallLicensed)
        {
            if (!licenseStatus.IsTrialMode())
            {
                ConfigStorageLoggers.ConfigStorageLogger.LogError("UnlicensedVideowallUsage. Не лицензированное использование видеостены.");
            }
            else
            {
                ConfigStorageLoggers.ConfigStorageServerLogger.LogDebug("UnlicensedVideowallUsage. Не лицензированное использование видеостены.");
            }
        }
        return isVideowallLicensed;
    }
}
