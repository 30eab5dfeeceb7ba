using System;
using System.Collections.Generic;
using Localization;
using Gardalor.GUI.Reports;

/// <summary>
/// Must match the Guid returned by Id below; both strings have to change together.
/// </summary>
[System.Runtime.InteropServices.Guid("0D4F85D2-1859-490C-9644-66BAFCCB814C")]
class CrowdCounterPlugin : Gardalor.IPlugin
{
    public Guid Id
    {
        get { return new Guid("0D4F85D2-1859-490C-9644-66BAFCCB814C"); }
    }

    public string Name
    {
        get { return Strings.Plugins.CrowdCounter.CrowdCounterPluginName; }
    }

    public string VendorName
    {
        get {return "Brirarel";}
    }

    /// <summary>
    /// Visualiser registration names the analyst by its type GUID, so the analyst is registered
    /// first and its GUID passed along.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        PluginContext.AppInfo = host.GetAppInfo();

        host.RegisterAnalyst(typeof(QueueCounterPlugin));

        var analysts = new List<Guid>
        {
            typeof(QueueCounterPlugin).GUID
        };

        host.RegisterRTVisualizer(typeof(QueueCounterVisualiser), analysts);

        // All three event types are registered so the host can store and deliver them; the report
        // reads QueueCountEvent and the visualiser QueueCountVisEvent.
        host.RegisterExternalEvent(typeof(QueueCounter.QueueCountEvent));
        host.RegisterExternalEvent(typeof(QueueCounter.QueueCountAlertEvent));
        host.RegisterExternalEvent(typeof(QueueCounter.QueueCountVisEvent));
    }
}
