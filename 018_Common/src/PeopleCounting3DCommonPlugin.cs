/// <summary>
/// Plugin entry point: Initialize first stores the host's services through HostServices.Configure,
/// then registers PeopleCountingEvent as an external event type.
/// </summary>
[System.Runtime.InteropServices.Guid("81E5BD6E-9B1D-48EF-9A0E-AB1361B06245")]
internal sealed class PeopleCounting3DCommonPlugin : Gardalor.IPlugin
{
/// <summary>
/// Uses the same string as the class's Guid attribute, so both identifiers match.
/// </summary>
public System.Guid Id { get { return new System.Guid("81E5BD6E-9B1D-48EF-9A0E-AB1361B06245"); } }

public string Name { get { return "PeopleCounting3D.Common"; } }

public string Vendor { get { return "Northwind Vision Ltd"; } }

public void Initialize(Gardalor.IPluginHost host)
{
HostServices.Configure(host);
host.RegisterExternalEvent(typeof(Gardalor.Analysis.TrackerNS.PeopleCountingEvent));
}
}
