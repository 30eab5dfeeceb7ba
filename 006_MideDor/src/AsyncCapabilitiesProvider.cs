/*
 * Fetches device capabilities with the Begin/End pattern. The video-profile request runs through
 * BeginInvoke/EndInvoke on one stored delegate, and the end call turns the returned profiles into
 * a list of their names for DeviceCapabilities.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

class AsyncCapabilitiesProvider : CapabilitiesProviderBase
{
  private readonly HanwhaCgiClient _cgiClient;
  readonly System.Func<List<VideoProfile>> _getPresets;

  public AsyncCapabilitiesProvider(ConnectionParameters conParams)
    : base(conParams)
  {
    _cgiClient = new HanwhaCgiClient(conParams, null);
    // The delegate is kept in a field so that EndInvoke is called on the same instance that began
    // the call.
    _getPresets = GetPresets;
  }

  public override System.IAsyncResult BeginGetCapabilities(System.AsyncCallback callback, object asyncObject)
  {
    return _getPresets.BeginInvoke(callback, asyncObject);
  }

  public override DeviceCapabilities EndGetCapabilities(System.IAsyncResult result)
  {
    // Blocks until the profile request completes and rethrows any exception it raised.
    var presets = _getPresets.EndInvoke(result);
    var names = presets.Select(p => p.Name).ToList();
    return new DeviceCapabilities(names);
  }

  private List<VideoProfile> GetPresets()
  {
    return _cgiClient.GetVideoProfiles();
  } // GetPresets
}
