/*
 * Gathers a device's stream names asynchronously by running a delegate that reads ONVIF profile
 * names and wraps them in DeviceCapabilities. BeginGetCapabilities stores the delegate in a field
 * that EndGetCapabilities reads, so each End call must follow its own Begin, and a second Begin
 * before End replaces the stored delegate. The state object picks what is queried: a StreamTypes
 * value selects one subscription mode, and any other state queries the non-pull-point mode, adding
 * pull-point names only when sub-stream formats are mixed.
 */
#pragma warning disable 1591

using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::Gardalor;
using global::Gardalor.Config;
using global::Gardalor.IpDevices;
using global::Gardalor.RealTimeFrameProviding;


public class DeviceCapabilitiesProvider : CapabilitiesProviderBase
{
	private readonly ConnectionParameters _connectionParameters;
	private readonly SubStreamParameters[] _subParams;
	private Func<System.Collections.Generic.List<string>> _capabilitiesLoader;
	
	public DeviceCapabilitiesProvider(ConnectionParameters connectionParameters, SubStreamParameters[] subParams)
		: base(connectionParameters)
	{
		_connectionParameters = connectionParameters;
		_subParams = subParams;
	}
	
	public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
	{
		// The state is captured in the closure and also passed to BeginInvoke, so the callback
		// receives the same object.
		_capabilitiesLoader = () => LoadStreamNames(state);
		return _capabilitiesLoader.BeginInvoke(callback, state);
	}
	
	public override DeviceCapabilities EndGetCapabilities(IAsyncResult result)
	{
		System.Collections.Generic.List<string> streamNames = _capabilitiesLoader.EndInvoke(result);
		return new DeviceCapabilities(streamNames);
	}
	
	private System.Collections.Generic.List<string> LoadStreamNames(object callbackState)
	{
		if (callbackState is StreamTypes)
		{
			var subStreamName = (StreamTypes)callbackState;
			bool isMain = subStreamName == StreamTypes.MainStream;
			IEnumerable<string> streamNames = RequestStreamNames(isMain);
			return System.Linq.Enumerable.ToList(streamNames);
		}
		IEnumerable<string> cameraStreamNames = RequestStreamNames(false);
		// True when no sub-stream uses H264_30fromAtsp, despite the name.
		bool isAllCodecH264 = _subParams.All(param => param.StreamFormat != VideoStreamFormats.H264_30fromAtsp);
		bool isAllCodecH264Atsp = _subParams.All(param => param.StreamFormat == VideoStreamFormats.H264_30fromAtsp);
		// Uniform formats need only the first query; for example, one Atsp and one other
		// sub-stream fall through and query both modes.
		if (isAllCodecH264 || isAllCodecH264Atsp)
		{
			return System.Linq.Enumerable.ToList(cameraStreamNames);
		}
		var pullPointStreams = RequestStreamNames(true);
		// Union drops duplicates, so a profile name returned by both queries appears once.
		cameraStreamNames = cameraStreamNames.Union(pullPointStreams);
		return System.Linq.Enumerable.ToList(cameraStreamNames);
	}
	
	private IEnumerable<string> RequestStreamNames(bool isPullPointSubscription)
	{
		// A pull-point request with exactly one sub-stream yields nothing and creates no client.
		if (isPullPointSubscription && _subParams.Length == 1)
		{
			return Enumerable.Empty<string>();
		}
		var client = OnvifClientSelector.CreateOnvifClient(_connectionParameters, _subParams, isPullPointSubscription, true);
		client.LoadCapabilities();
		var profiles = client.GetProfiles();
		var names = profiles.Select(p => p.Name);
		return names;
	}
}
