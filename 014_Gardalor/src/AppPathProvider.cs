using System;

/// <summary>
/// Where the server runs from and keeps its data, and how it runs: IsServerMode is set when the
/// server is made; IsStandalone is set for a server run without the gateway.
/// </summary>
internal static class AppPathProvider
{
	internal static bool IsServerMode { get; set; }

	internal static bool IsStandalone { get; set; }

	internal static string GetAppPath()
	{
		return AppDomain.CurrentDomain.BaseDirectory;
	}

	internal static string GetDataPath()
	{
		return AppDataLocator.GetAppDataPath();
	}
}
