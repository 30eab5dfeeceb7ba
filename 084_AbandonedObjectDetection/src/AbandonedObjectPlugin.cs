/*
 * Gives the abandoned-object plugin its identity and, when the host calls Initialize, registers
 * three external event types: warning, alert and delete.
 */
using Gardalor;
using Gardalor.Analysis.AbandonedObjectDetector;
using System;
using System.Runtime.InteropServices;

[Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB")]
public class AbandonedObjectPlugin : IPlugin
{
    /// <summary>
    /// Builds its Guid from the same string as the class attribute, so both must be changed
    /// together.
    /// </summary>
    public Guid Id { get { return new Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB"); } }
    public string Name { get { return Localization.Strings.Plugins.AbandonedObjectDetector.PluginName + ".Common"; } }
    public string Vendor { get { return "Macroscop SDK"; } }

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(AbandonedObjectWarningEvent));
        host.RegisterExternalEvent(typeof(AbandonedObjectAlertEvent));
        host.RegisterExternalEvent(typeof(AbandonedObjectDeleteEvent));
    }
}
