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

	/// <summary>The program's file (its folder is GetAppPath()): the neuro tracking finds its trained network beside it.</summary>
	public static string GetExecutablePath()
	{
		return Path.Combine(GetAppPath(), AppDomain.CurrentDomain.FriendlyName);
	}

	public static string GetCommonPluginsDir()
	{
		return Path.Combine(AppDataLocator.GetAppDataPath(), "Plugins");
	}
}
