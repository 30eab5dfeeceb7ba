using System;

/// <summary>
/// Where the server runs from and keeps its data, and how it runs: IsServerMode is set when the
/// server is made; IsStandalone is the standalone mode the standalone application sets before it builds its server
/// (GeneralConfig.IsStandaloneMode): such a server runs without the gateway.
/// </summary>
internal static class AppPathProvider
{
	internal static bool IsServerMode { get; set; }

	internal static bool IsStandalone { get { return Gardalor.GeneralConfig.IsStandaloneMode; } }

	internal static string GetAppPath()
	{
		return AppDomain.CurrentDomain.BaseDirectory;
	}

	internal static string GetDataPath()
	{
		return AppDataLocator.GetAppDataPath();
	}
}
