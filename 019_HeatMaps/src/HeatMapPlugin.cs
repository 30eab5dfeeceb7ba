/*
 * Plugin entry point. Initialize registers with the host the heat-map analyst, the real-time
 * visualizer bound to that analyst's type GUID, the report, two external event types and the
 * field-of-view picture provider. It then stores the host and its application info in
 * PluginContext for use by other code.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using System.Collections.Generic;
using HeatMaps.Logic;

[Guid("2FEC4CBE-9308-467B-A95D-1261926ED316")]
public class HeatMapPlugin : IPlugin
{
    public Guid Id => new Guid("2FEC4CBE-9308-467B-A95D-1261926ED316");

    public string Name => Localization.Strings.Plugins.HeatMaps.HeatMapPluginName;

    public string Vendor => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        host.RegisterAnalyst(typeof(HeatMapPlugin2));
        var supportedAnalysts = new List<Guid> { typeof(HeatMapPlugin2).GUID };
        host.RegisterRTVisualizer(typeof(HeatMapVisualizer), supportedAnalysts);
        host.RegisterReport(typeof(HeatMaps.GUI.Report.HeatMapsReport));
        host.RegisterExternalEvent(typeof(HeatMapDbDumpEvent));
        host.RegisterExternalEvent(typeof(HeatMapBackgroundEvent));
        host.RegisterCameraFieldOfViewPictureProvider(typeof(HeatMapsFieldOfViewPictureProvider));
        PluginContext.Host = host;
        PluginContext.AppInfo = host.GetAppInfo();
    }
}
