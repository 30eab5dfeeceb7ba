/*
 * Registers the heat map client parts with the plugin host: an analyst client type, a real-time
 * visualizer tied to one fixed GUID, and a camera field-of-view picture provider.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;

[Guid("662A045C-DF42-4728-9EFA-E36DD3CE053B")]

class HeatMapClientPlugin : IPlugin
{
	public Guid Id { get { return new Guid("662A045C-DF42-4728-9EFA-E36DD3CE053B"); } }

	public string Name { get { return "HeatMaps.Client"; } }

	public string Company { get { return "Example Vendor Ltd."; } }

	public void Initialize(IPluginHost host)
	{
		host.RegisterAnalystClient(typeof(HeatMapAnalystClient));

		// This GUID is the same one HeatMapVisualizer uses to address its channel commands.
		List<Guid> list = new List<Guid> {Guid.Parse("EDF48EE0-78B0-45C0-93A0-98E739996124")};
		host.RegisterRTVisualizer(typeof(HeatMapVisualizer), list);
		host.RegisterCameraFieldOfViewPictureProvider(typeof(HeatMapPictureProvider));
	}
}
