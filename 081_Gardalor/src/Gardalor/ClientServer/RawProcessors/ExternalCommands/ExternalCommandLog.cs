using Gardalor;

/// <summary>
/// Called with the name of the external command a request runs ("ExportArchive") as the request starts: the name
/// goes to the HTTP API's log of external commands, as 078's command processor logs its command's type.
/// </summary>
internal static class ExternalCommandLog
{
	public static void LogCommand(string commandName)
	{
		HttpLog.LogComment("HttpExternalCommand", new string[] { commandName });
	}
}
