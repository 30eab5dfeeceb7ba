/*
 * Registers three external event types with the host when initialized: the abandoned-object
 * detector's warning, alert and delete events.
 */
using Gardalor;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

[Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB")]
public class AbandonedObjectDetectorPlugin : IPlugin
{
    /// <summary>
    /// Same value as the class's Guid attribute, so both must be changed together.
    /// </summary>
    public Guid Id { get; } = new Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB");
    /// <summary>
    /// The localized plugin name with ".Common" appended.
    /// </summary>
    public string Name { get; } = Localization.Strings.Plugins.AbandonedObjectDetector.PluginName + ".Common";

    public string Vendor { get; } = "Macroscop SDK";

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectWarningEvent));
        host.RegisterExternalEvent(typeof(Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectAlertEvent));
        host.RegisterExternalEvent(typeof(Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectDeleteEvent));
    }
}
