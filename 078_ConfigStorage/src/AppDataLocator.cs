using System;
using System.IO;

/// <summary>
/// Where the server keeps its data: the configuration store, server configs and caches live under this folder.
/// </summary>
public static class AppDataLocator
{
	public static string GetAppDataPath()
	{
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Gardalor");
	}
}
