/*
 * Plugin entry point: Initialize gives the host to PluginContext and then registers
 * MotionObjectEvent as an external event. Id returns the same GUID as the class's Guid attribute.
 */
using System;

using Gardalor;

[System.Runtime.InteropServices.Guid("85E16CBC-E673-40D1-9D99-CA48784BBC74")]
internal sealed class InteractiveSearchPlugin : IPlugin
{
    public Guid Id => new("85E16CBC-E673-40D1-9D99-CA48784BBC74");

    public string Name => "InteractiveSearch.Common";

    public string Manufacturer => "Example Vision, LLC";

    public void Initialize(IPluginHost host)
    {
        PluginContext.Initialize(host);
        host.RegisterExternalEvent(typeof(Gardalor.RealTimeFrameProviding.MotionObjectEvent));
    }
}
