/*
 * Tracks whether the current config allows video wall use and answers license checks.
 * UpdateVideowallLicense recomputes a flag from the config's servers, and CheckVideowallLicense
 * returns that flag. For the first five minutes after construction, however, the check returns
 * true whatever the flag says. An unlicensed result is logged as an error for multi-server storage
 * and only as debug for single-server storage.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Gardalor.Config;
using Gardalor.Logger;

internal class VideowallLicenseChecker
{
    /// <summary>
    /// Grace period measured from construction by the stopwatch, not from the first update.
    /// </summary>
    private const int MINUTES_WAITING_FOR_THE_FIRST_INFORMATION_FROM_SERVERS = 5;

    private bool configIsLicensed;
    private readonly Stopwatch stopwatch;
    private readonly IConfigStoragePrivate configStorage;

    public VideowallLicenseChecker(IConfigStoragePrivate configStorage)
    {
        this.configStorage = configStorage;
        this.configIsLicensed = false;
        this.stopwatch = Stopwatch.StartNew();
    }

    public void UpdateVideowallLicense(CommonConfig config)
    {
        if (config == null)
        {
            throw new ArgumentNullException("config");
        }

        try
        {
            // The config is licensed only when no server's LicParams has IsVideoWallDisabled set
            // to true. Null LicParams counts as not disabled, and an empty server list gives true.
            // If an exception is thrown here, it is logged and the previous flag stays.
            bool currentValue = config.Servers.Any(x => x.LicParams?.IsVideoWallDisabled == true) == false;

            this.configIsLicensed = currentValue;
        }
        catch (Exception exception)
        {
            Logger.Instance.CreateLogWriter("VideowallLicenseProtector").LogException(exception, "Error trying to update a video wall license");
        }
    }

    public bool CheckVideowallLicense()
    {
        // 5 * 60 * 1000 = 300000 ms; until then true is returned without reading the flag or
        // storage info.
        if (this.stopwatch.ElapsedMilliseconds < VideowallLicenseChecker.MINUTES_WAITING_FOR_THE_FIRST_INFORMATION_FROM_SERVERS * 60 * 1000)
            return true;

        if (this.configIsLicensed == false)
        {
            // Storage info is queried only after the grace period and only when the config is
            // unlicensed.
            if (!this.configStorage.GetStorageInfo().IsSingleServer())
            {
                Logger.Instance.CreateLogWriter(this).LogError("UnlicensedVideOwallusage.Not licensed using video walls.");
            }
            else
            {
                Logger.Instance.CreateLogWriter(this).LogDebug("UnlicensedVideOwallusage.Not licensed using video walls.");
            }
        }

        return this.configIsLicensed;
    }
}
