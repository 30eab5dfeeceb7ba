/*
 * Registers the heat-map analyst, its real-time visualizer, report, two external event types and a
 * camera field-of-view picture provider with the host. It then keeps the host and its app info in
 * static PluginRuntime fields for other plugin code.
 */
using System;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.AnalysisSettings;
using HeatMaps.GUI.Report;
using HeatMaps.Logic;

[System.Runtime.InteropServices.Guid("2FEC4CBE-9308-467B-A95D-1261926ED316")]
public class HeatMapPlugin : IPlugin
{
    public Guid Id { get { return new Guid("2FEC4CBE-9308-467B-A95D-1261926ED316"); } }

    public string Name { get { return Localization.Strings.Plugins.HeatMaps.HeatMapPluginName; } }

    public string Manufacturer { get { return "Contoso Video"; } }


    public void Initialize(IPluginHost host)
    {
        host.RegisterAnalyst(typeof(HeatMapAnalyst));
        // The visualizer is registered as a consumer of the analyst by listing the analyst type's
        // GUID.
        var consumers = new System.Collections.Generic.List<Guid>
        {
            typeof (HeatMapAnalyst).GUID,
        };
        host.RegisterRTVisualizer(typeof(HeatMapVisualizer), consumers);
        host.RegisterReport(typeof(HeatMapsReport));
        host.RegisterExternalEvent(typeof(HeatMapDbDumpEvent));
        host.RegisterExternalEvent(typeof(HeatMapBackgroundEvent));
        host.RegisterCameraFieldOfViewPictureProvider(typeof(CameraFieldOfViewPictureProvider));

        PluginRuntime.Host = host;
        PluginRuntime.AppInfo = host.GetAppInfo();
    }
}
