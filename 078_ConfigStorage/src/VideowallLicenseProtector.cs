/*
 * Decides whether videowall use is allowed. For the first five minutes after construction it
 * always is. After that, it is allowed only if the last config passed to UpdateVideowallLicense
 * had a server whose license does not disable the videowall. Each refused check is logged as an
 * error, except when the disabled-features info marks the videowall disabled, in which case it is
 * logged only at debug level.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Gardalor.Config;

internal class VideowallLicenseProtector
{
    private const int LicenseCheckGracePeriodMs = 300000;

    private readonly DisabledFeaturesInfo _disabledFeaturesInfo;

    private readonly Stopwatch _stopwatch;

    private bool _isVideowallLicensed;

    public VideowallLicenseProtector(DisabledFeaturesInfo disabledFeaturesInfo)
    {
        _disabledFeaturesInfo = disabledFeaturesInfo;
        _isVideowallLicensed = false;
        _stopwatch = Stopwatch.StartNew();
    }

    public void UpdateVideowallLicense(CommonConfig config)
    {
        if (config == null)
        {
            throw new ArgumentNullException("config");
        }

        try
        {
            // A null config is rejected before this point. If reading Servers throws, the
            // exception is logged and the previous flag is kept.
            _isVideowallLicensed = config.Servers.Any((SecServer server) => server.LicParams != null && !server.LicParams.IsVideoWallDisabled);
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("VideowallLicenseProtector")
                .LogException(ex, "Ошибка при попытке обновить лицензию на видеостену");
        }
    }

    public bool IsVideowallAllowed()
    {
        if (_stopwatch.ElapsedMilliseconds < 300000)
        {
            return true;
        }
        if (!_isVideowallLicensed)
        {
            if (!_disabledFeaturesInfo.IsVideowallDisabled())
            {
                LoggerHub.ConfigStorageLogger
                    .LogError("UnlicensedVideowallUsage. Не лицензированное использование видеостены.");
            }
            else
            {
                LoggerHub.ConfigStorageServerLogger
                    .LogDebug("UnlicensedVideowallUsage. Не лицензированное использование видеостены.");
            }
        }
        return _isVideowallLicensed;
    }
}
