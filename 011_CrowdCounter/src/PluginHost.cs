/// <summary>
/// Holds one process-wide Gardalor.IPluginAppInfo in a public static field, which is null until
/// assigned.
/// </summary>
public static class PluginHost
{
    public static Gardalor.IPluginAppInfo AppInfo;
}
