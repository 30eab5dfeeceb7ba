/*
 * Plugin entry point that gives the host a fixed Guid, name and vendor, and on Initialize passes
 * the host to PluginContext and then registers three event types with it.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

/// <summary>
/// Класс плагина
/// </summary>
[Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
internal class SmokeFireDetectorPlugin : IPlugin
{
    /// <summary>
    /// Matches the Guid attribute on the class.
    /// </summary>
    public Guid Id => new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220");
    public string Name => "SmokeFireDetector.Common";
    public string Vendor => "Example Vendor Ltd.";

    public void Initialize(IPluginHost host)
    {
        PluginContext.Initialize(host);
        host.RegisterExternalEvent(typeof(SmokeFireDetectorLogic.SmokeAlarmEvent));
        host.RegisterExternalEvent(typeof(SmokeFireDetectorLogic.SmokeFireVisualisationEvent));
        host.RegisterExternalEvent(typeof(SmokeFireDetectorLogic.FireAlarmEvent));
    }
}
