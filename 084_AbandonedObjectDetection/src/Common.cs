/*
 * Plugin entry point. It reports a fixed id and name and, in Initialize, registers the warning,
 * alert and delete event types with the host.
 */
using Gardalor;
using Gardalor.Analysis.AbandonedObjectDetector;
using System;
using System.Runtime.InteropServices;
using Localization;

[Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB")]
public class AbandonedObjectPlugin : IPlugin
{
    public Guid Id
    {
        // Same value as the class's Guid attribute. A new Guid value is built on each read.
        get { return new Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB"); }
    }

    /// <summary>
    /// The localized plugin name with ".Common" appended.
    /// </summary>
    public string Name { get { return Strings.Plugins.AbandonedObjectDetector.PluginName + ".Common"; } }

    public string ProviderName
    {
        get { return "Macroscop SDK"; }
    }

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(AbandonedObjectWarningEvent));
        host.RegisterExternalEvent(typeof(AbandonedObjectAlertEvent));
        host.RegisterExternalEvent(typeof(AbandonedObjectDeleteEvent));
    }
}

internal class McObfuscationAttribute : System.Attribute
{
    public McObfuscationAttribute(string options)
    { }
}
