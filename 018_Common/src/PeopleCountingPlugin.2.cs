/*
 * Identifies the plugin by a fixed Guid, name and vendor, and on Initialize passes the host to
 * PluginServices, then registers PeopleCountingEvent as an external event.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis.TrackerNS;

// ReSharper disable once CheckNamespace
[Guid("81E5BD6E-9B1D-48EF-9A0E-AB1361B06245")]
internal sealed class PeopleCountingPlugin : IPlugin
{
    /// <summary>
    /// Repeats the Guid attribute's value, so the two are kept equal.
    /// </summary>
    public Guid Id => new Guid("81E5BD6E-9B1D-48EF-9A0E-AB1361B06245");
    public string Name => "PeopleCounting3D.Common";
    public string Vendor => "Northwind Vision Labs";

    public void Initialize(IPluginHost host)
    {
        PluginServices.ConfigureHost(host);
        host.RegisterExternalEvent(typeof(PeopleCountingEvent));
    }
}
