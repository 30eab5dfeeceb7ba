/*
 * Plugin entry point that reports a fixed identity and, when initialized, registers
 * AndromedaExternalAction with the supplied host.
 */
using Gardalor;
using System;
using Andromeda;

[PluginGUIName("AndromedaPlugin")]
[PluginHasSettings]
public class AndromedaPlugin : IPlugin
{

    public Guid Id
    {
        // A new Guid is parsed from the same literal on every read, so the Id never changes
        // between calls.
        get { return new Guid("11054817-12A5-4B00-BA53-2D5B17D0A09E"); }
    }

    public string Name
    {
        get { return "AndromedaPlugin"; }
    }

    public string SdkName
    {
        get { return "MACROSCOP SDK"; }
    }

    public void Initialize(IPluginHost host)
    {
        // Only the action's Type is passed to the host, not an instance.
        host.RegisterExternalAction(typeof(AndromedaExternalAction));
    }
}
