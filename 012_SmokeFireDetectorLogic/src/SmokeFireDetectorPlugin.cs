/*
 * IPlugin implementation whose Id repeats its GuidAttribute; the same GUID string is the
 * EventSource of several event classes. Initialize passes the host to
 * PluginHostContext.InitializeHost and then registers the smoke, visualisation and fire event
 * types as external events, so the host can handle them.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using SmokeFireDetectorLogic;

/// <summary> Плагин детектирования пламени и дыма. </summary>
[GuidAttribute("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
class SmokeFireDetectorPlugin : IPlugin
{
    public Guid Id => new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220");
    public string Name => "SmokeFireDetector.Common";
    public string Vendor => "Sample Vendor Ltd";

    public void Initialize(IPluginHost host)
    {
        PluginHostContext.InitializeHost(host);
        host.RegisterExternalEvent(typeof(SmokeAlarmEvent));
        host.RegisterExternalEvent(typeof(SmokeFireVisualisationEvent));
        host.RegisterExternalEvent(typeof(FireAlarmEvent));
    }
}

/// <summary> Простенький Аттрибут для классов, которые не следует обфусцировать. </summary>
internal class McObfuscationAttribute: Attribute
{
    public McObfuscationAttribute(string reason)
    {
    }
}
