/// <summary>
/// Names of the program's own processes and files that more than one part must agree on: the server's, the updater's
/// (071, built as BrirarelUpdater.exe) and those of the programs installed beside the server, which an update stops
/// (InstallUpdateRequestProcessor; their process names are their own names, as no file names them otherwise).
/// </summary>
public static class AppConstants
{
	/// <summary>
	/// The server's process name (its executable's name without the extension), as the process list shows it.
	/// </summary>
	public const string GalsaVelExeFileName = "GalsaVel";

	public const string GalsaVel = GalsaVelExeFileName;
	public const string UpdaterName = "BrirarelUpdater";
	public const string Configurator = "Configurator";
	public const string ConverterProcess = "ConverterProcess";
	public const string ConverterService = "ConverterService";
	public const string AchAnalysisMonitor = "AchAnalysisMonitor";
	public const string AchServer = "AchServer";
	public const string AntispamCheckerProcess = "AntispamCheckerProcess";
	public const string AntispamCheckerService = "AntispamCheckerService";
	public const string ExportNotificationSenderProcess = "ExportNotificationSenderProcess";
	public const string NetmapService = "NetmapService";
	public const string WebSocketService = "WebSocketService";
	public const string WhiteListCheckerService = "WhiteListCheckerService";
	public const string WhiteListCheckerProcess = "WhiteListCheckerProcess";
	public const string AuxiliaryProcess = "AuxiliaryProcess";
}
