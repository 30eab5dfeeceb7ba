/*
 * Initialize fills PluginContext from the host before registering PeopleCountingEvent as an
 * external event type; Id returns the same GUID as the class's Guid attribute.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis.TrackerNS;

[Guid("81E5BD6E-9B1D-48EF-9A0E-AB1361B06245")]
internal sealed class PeopleCountingPlugin : IPlugin
{
    public Guid Id => new Guid("81E5BD6E-9B1D-48EF-9A0E-AB1361B06245");

    public string Name => "PeopleCounting3D.Common";

    public string Vendor => "Example Vision Works";

    public void Initialize(IPluginHost host)
    {
        PluginContext.Configure(host);
        host.RegisterExternalEvent(typeof(PeopleCountingEvent));
    }
}
