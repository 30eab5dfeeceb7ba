/*
 * Identifies the plugin to the host. On initialization it first stores the host in
 * PluginHostContext and then registers six event types with the host as external events.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Id returns this same GUID, so the two should change together.
/// </summary>
[Guid("FF28C80B-CCAF-4F57-82A6-3C8079771005")]
class TrackingCommonPlugin : Gardalor.IPlugin
{
	public Guid Id
	{
		get
		{
			return new Guid("FF28C80B-CCAF-4F57-82A6-3C8079771005");
		}
	}
	public string Name
	{
		get
		{
			return "Tracking.Common";
		}
	}

	public string Vendor
	{
		get
		{
			return "Sample Vendor Ltd";
		}
	}

	public void Initialize(Gardalor.IPluginHost host)
	{
		// Attaching comes first so the shared context is filled before any event registration
		// runs.
		PluginHostContext.Attach(host);
		host.RegisterExternalEvent(typeof(Gardalor.Analysis.TrackerNS.TrackElementEvent));
		host.RegisterExternalEvent(typeof(Gardalor.Analysis.TrackerNS.TrackElementExEvent));
		host.RegisterExternalEvent(typeof(Tracking.Common.Events.TrackResolveEvent));
		host.RegisterExternalEvent(typeof(Gardalor.Analysis.TrackerNS.TrackAlertEvent));
		host.RegisterExternalEvent(typeof(Gardalor.Analysis.TrackerNS.TrackAlertSaveableEvent));
		host.RegisterExternalEvent(typeof(Tracking.Common.Events.TrackAlertZoneElementEvent));
	}
}
