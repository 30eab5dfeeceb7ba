/*
 * Static slot holding the host's app info, filled during plugin initialization.
 */
using Gardalor;

public static class AppInfoHolder
{
    public static IPluginAppInfo AppInfo;
}
