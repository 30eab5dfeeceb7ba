/*
 * Reports a camera's capabilities as the names of its video profiles, fetched asynchronously.
 * BeginGetCapabilities starts the CGI profile query on a delegate through BeginInvoke.
 * EndGetCapabilities must then be called with the returned IAsyncResult to collect the list and
 * wrap the names in DeviceCapabilities. An empty or failed reply yields an empty name list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

class WiseNetCapabilitiesProvider : CapabilitiesProviderBase
{
	#region Private Data Members
	private readonly CgiDeviceClient _queryProcessor;
	private readonly Func<List<VideoProfile2>> _getVideoProfiles;
	#endregion

	#region Constructor
	public WiseNetCapabilitiesProvider(ConnectionParameters conParams) : base(conParams)
	{
		_queryProcessor = new CgiDeviceClient(conParams, null);
		// One delegate instance is kept in a field because EndInvoke must be called on the same
		// delegate that began the call.
		_getVideoProfiles = new Func<List<VideoProfile2>>(QueryVideoProfiles);
	}
	#endregion


	#region BeginGetCapabilities
	public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
	{
		return _getVideoProfiles.BeginInvoke(callback, state);
	}
	#endregion


	#region EndGetCapabilities
	public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
	{
		List<VideoProfile2> videoProfiles = _getVideoProfiles.EndInvoke(asyncResult);
		List<string> profileNames = videoProfiles.Select(p => p.Name).ToList();

		return new DeviceCapabilities(profileNames);
	}
	#endregion


	#region QueryVideoProfiles
	private List<VideoProfile2> QueryVideoProfiles()
	{
		return _queryProcessor.GetVideoProfiles();
	}
	#endregion
}
