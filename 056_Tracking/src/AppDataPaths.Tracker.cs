using System.IO;
using Gardalor;

/// <summary>The tracker's part of the data paths: the server's information the plug-in was given, and where the tracker keeps its data.</summary>
public static partial class AppDataPaths
{
    public static IPluginAppInfo Current
    {
        get { return AppInfoHolder.AppInfo; }
    }

    /// <summary>The tracker's folder under the server's common configuration folder (made when missing).</summary>
    public static string GetDataDirectory()
    {
        string folder = Path.Combine(Current.CommonApplicationConfigPath, "Tracker");
        Directory.CreateDirectory(folder);
        return folder;
    }
}
