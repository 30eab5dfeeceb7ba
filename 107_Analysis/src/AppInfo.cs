using System;
using System.IO;

/// <summary>
/// Where the analysis finds the program's folders: the program's own folder (its data folders under it) and the
/// common plug-in folder, which keeps each plug-in's parameters under the folder of its id.
/// </summary>
public static class AppInfo
{
	public static string GetAppPath()
	{
		return AppDomain.CurrentDomain.BaseDirectory;
	}

	public static string GetCommonPluginsDir()
	{
		return Path.Combine(AppDataLocator.GetAppDataPath(), "Plugins");
	}
}
