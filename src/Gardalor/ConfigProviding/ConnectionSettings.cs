namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// Tells the configuration store which build of the program it runs in. The server's own build is none of the
	/// special builds: it is not the control storage's build nor the soft client's, and it does not skip the check
	/// of the monitoring's servers at start.
	/// </summary>
	public class ConnectionSettings : IService
	{
		private readonly AppBuildConfiguration _appBuildConfiguration = new AppBuildConfiguration(false, false, false);

		public AppBuildConfiguration GetAppBuildConfiguration()
		{
			return _appBuildConfiguration;
		}

		/// <summary>
		/// The build as a whole, asked what it supports.
		/// </summary>
		public AppBuildConfiguration GetWholeConfig()
		{
			return _appBuildConfiguration;
		}
	}

	/// <summary>
	/// The build of the program: the control storage's (which hands every user the whole configuration), the soft
	/// client's (which keeps no video wall), or one that cleans up instead of checking the monitoring's servers.
	/// </summary>
	public class AppBuildConfiguration
	{
		private readonly bool _controlStorageBuild;
		private readonly bool _softclient;
		private readonly bool _cleanupThenBackup;

		public AppBuildConfiguration(bool controlStorageBuild, bool softclient, bool cleanupThenBackup)
		{
			_controlStorageBuild = controlStorageBuild;
			_softclient = softclient;
			_cleanupThenBackup = cleanupThenBackup;
		}

		public bool IsControlStorageBuild()
		{
			return _controlStorageBuild;
		}

		public bool IsSoftclient()
		{
			return _softclient;
		}

		public bool IfCleanupThenBackup()
		{
			return _cleanupThenBackup;
		}

		/// <summary>
		/// Every build but the soft client's keeps video walls.
		/// </summary>
		public bool CheckSupportVideowalls()
		{
			return !_softclient;
		}
	}
}
