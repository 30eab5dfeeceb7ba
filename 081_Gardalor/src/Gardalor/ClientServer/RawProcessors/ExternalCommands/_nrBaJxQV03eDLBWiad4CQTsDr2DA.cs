using Gardalor;

/// <summary>
/// Called with the name of the external command a request runs ("ExportArchive") as the request starts: the name
/// is written to the client server's log.
/// </summary>
internal static class _nrBaJxQV03eDLBWiad4CQTsDr2DA
{
	private static readonly IMcLogger Logger = LoggerFactory.GetLogger("ClientServer");

	public static void _lURs2WAkHHzB8UKW3VWLr3TKs0q(string commandName)
	{
		Logger.LogDebug("External command: " + commandName);
	}
}
