/// <summary>
/// Holds one shared, static, publicly settable application-info reference, initially null.
/// </summary>
public static class PluginContext {
    public static Gardalor.IPluginAppInfo AppInfo;
}
