namespace Gardalor
{
	/// <summary>
	/// The run state of the server: Stopped until it has started; Locked when too many restarts in a row
	/// stopped it, Failed when its start failed (no licence), DatabaseError when its database did not open. The
	/// standalone server's status also names Unknown (no info yet), Unconfigured, Invalid and NoLicense, which nothing
	/// in the source sets.
	/// </summary>
	public enum ServerStates
	{
		Stopped,
		Started,
		Stopping,
		Failed,
		Locked,
		DatabaseError,
		Connected,
		Unknown,
		Unconfigured,
		Invalid,
		NoLicense,
		// The states 051's connection page (ConnectionSettingsPage) names, each its own value (the states are written
		// out by name, so no second name for a value).
		Active,
		Undefined,
		NotConfigured,
		ConfigurationError,
		InvalidLicense,
		ArchiveDisaster,
		PortAlreadyUsed
	}

	/// <summary>
	/// How the saved server state is taken: to read it, or to change it (a change marks it for saving).
	/// </summary>
	public enum ServerStateAccess
	{
		Read,
		Write
	}
}
