using System.Linq;

/// <summary>
/// Decides whether videowall use is licensed. UpdateVideowallLicense recomputes a cached flag from
/// a config's servers, and CheckVideowallLicense returns that flag once a five-minute grace period
/// since construction has passed, logging any unlicensed use.
/// </summary>
internal class VideowallLicenseChecker
{
	public VideowallLicenseChecker(IBackupSettings flagValueProvider)
	{
		_flagValueProvider = flagValueProvider;
		_licensedVideowallUsage = false;
        _copyTimer = System.Diagnostics.Stopwatch.StartNew();
	}

	public void UpdateVideowallLicense(Gardalor.Config.CommonConfig config)
	{
		if (config == null)
		{
			throw new System.ArgumentNullException("config");
		}

		// A server counts only when its LicParams is non-null and has VideowallEnabled set; an
		// empty server list gives false.
		_licensedVideowallUsage = config.Servers.Any(server => server.LicParams != null && server.LicParams.VideowallEnabled);
	}

	public bool CheckVideowallLicense()
	{
		// Within five minutes of construction every check passes whatever the license. The
		// stopwatch is never reset, so every later call uses the cached flag.
		if (_copyTimer.ElapsedMilliseconds < FlagCheckUpdatePeriod)
		{
			return true;
		}

		if (!_licensedVideowallUsage)
		{
			// When unlicensed, the backup flag only chooses where to log: false writes an error to
			// the main logger, and true writes a debug line to the server logger. The result is
			// false either way.
			if (!_flagValueProvider.GetValue())
			{
				LoggerProvider.Logger.LogError("UnlicensedVideowallUsage. Не лицензированное использование видеостены.");
			}
			else
			{
				LoggerProvider.ServerLogger.LogDebug("UnlicensedVideowallUsage. Не лицензированное использование видеостены.");
			}
		}

		return _licensedVideowallUsage;
	}

	private bool _licensedVideowallUsage;
	private readonly System.Diagnostics.Stopwatch _copyTimer;
	private const int FlagCheckUpdatePeriod = 5 * 60 * 1000; //5 min
	private readonly IBackupSettings _flagValueProvider;
}
