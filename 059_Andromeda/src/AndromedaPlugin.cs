#pragma warning disable CS1591
/// <summary>
/// Represents a plugin.
/// </summary>
[Gardalor.PluginHasSettings]
[Gardalor.PluginGUIName("AndromedaPlugin")]
public class AndromedaPlugin : Gardalor.IPlugin
{
    /// <summary>
    /// Gets plugin identifier.
    /// </summary>
    public System.Guid Id
    {
        get
        {
            return new System.Guid("11054817-12A5-4B00-BA53-2D5B17D0A09E");
        }
    }

    /// <summary>
    /// Gets plugin name.
    /// </summary>
    public string Name
    {
        get
        {
            return "AndromedaPlugin";
        }
    }

    /// <summary>
    /// Gets plugin platform name.
    /// </summary>
    public string PlatformName
    {
        get
        {
            return "MACROSCOP SDK";
        }
    }

    /// <summary>
    /// Initialize plugin.
    /// </summary>
    /// <param name="host">Plugin host.</param>
    public void Initialize(Gardalor.IPluginHost host)
    {
        host.RegisterExternalAction(typeof(Andromeda.AndromedaExternalAction));
    }
}
#pragma warning restore CS1591
