/*
 * Static holder giving all plugin code shared access to host app info.
 */
using Gardalor;

public static class PluginAppInfoHolder
{
    /// <summary>
    /// Null until the plugin's Initialize stores host.GetAppInfo() here.
    /// </summary>
    public static IPluginAppInfo AppInfo;
}
