using System.IO;

/// <summary>
/// Where the analysis finds the program's folders: the common plug-in folder keeps each plug-in's parameters
/// under the folder of its id.
/// </summary>
public static class AppInfo
{
	public static string GetCommonPluginsDir()
	{
		return Path.Combine(AppDataLocator.GetAppDataPath(), "Plugins");
	}
}
