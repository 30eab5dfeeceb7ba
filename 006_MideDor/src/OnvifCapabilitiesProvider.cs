/*
 * Gets a camera's stream profile names over ONVIF through a begin/end pair. BeginGetProfiles
 * stores a delegate to LoadProfiles, which initializes the frame provider and then fetches its
 * profiles, and starts that delegate with BeginInvoke. EndGetCapabilities must be called on the
 * same instance with that result, because it ends the stored delegate and turns the profile names
 * into device capabilities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.OnvifMedia;
using Gardalor.IpDevices.Discovery;

/// <summary>
/// Извлекает информацию о камере при подключении через транспорт Onvif
/// </summary>
public class OnvifCapabilitiesProvider : CapabilitiesProviderBase
{
	private readonly OnvifFrameProvider2 frameProvider;

	private Func<List<Profile>> getProfiles;

	public OnvifCapabilitiesProvider(ConnectionParameters connectionParameters, SubStreamParameters[] subParams) : base(connectionParameters)
	{
		this.frameProvider = new OnvifFrameProvider2(connectionParameters, subParams, false, true);
	}

	public override IAsyncResult BeginGetProfiles(AsyncCallback callback, object state)
	{
		this.getProfiles = this.LoadProfiles;
        return getProfiles.BeginInvoke(callback, state);
    }

	public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
	{
		List<Profile> list = getProfiles.EndInvoke(asyncResult);
		List<string> substreams = list.Select((Profile p) => p.Name).ToList();
		return new DeviceCapabilities(substreams);
	}

	private List<Profile> LoadProfiles()
	{
		this.frameProvider.Initialize();
		return this.frameProvider.GetProfiles();
	}
}
