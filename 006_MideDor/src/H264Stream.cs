using System;
using System.Net.Sockets;
using System.Threading;
using Basic.AspectMonitor;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Utils.Network;

// Implements H.264 access via the RTSP port for MideDor-2 cameras
public class H264Stream : CameraStreamBase {
	
	public H264Stream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base(conParams, subParams) {
		PlayerRegistry.Set(true);
	}					

	protected override bool StartFrameProvider(CancellationToken token) {
		
		humanReadableAddress = NetworkAddressHelper.GetIpAddress (conParams.Address, AddressPart.Host, conParams.Address);

		if (subParams.StreamType == Gardalor.StreamTypes.HighQualityStream)
			urlExtension = GetMainStreamPath ();
		else if (subParams.StreamType == Gardalor.StreamTypes.SecondaryQualityStream)
			urlExtension = GetSubStreamPath ();
		// Only the high and secondary quality types assign urlExtension here. Any other type
		// leaves the field as it was, and a null or empty value stops startup with false.
		if (string.IsNullOrEmpty (urlExtension))
			return false;

		rtspUrl = string.Format(
			"rtsp://{0}:{1}{2}",
			humanReadableAddress,
			controlPort,
			urlExtension);

		return base.StartFrameProvider (token);
	}
	
	protected override string GetMainStreamPath() {
		FillParams ();
		return "/h264";
	}
	
	protected override string GetSubStreamPath() {
		FillParams ();
		return "/h264_2";
	}

	// reads the RTSP port from the camera parameters
	private void FillParams() {
		var result = CameraHttpClient3.HttpGet(
			CameraCredentials,
			string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", conParams.Address));
		Logger.Log("Definition of parameters." + Environment.NewLine +
			"Request: " + string.Format ("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", conParams.Address) + Environment.NewLine +
			"Answer: " + result);
		// int.Parse throws if the extracted Port value is null or not an integer, so a malformed
		// camera answer aborts the start instead of leaving an old port.
		controlPort  = int.Parse (ResponseParser.GetValueByName (result, "Port", new[] { '=' }, new char[0]));
	}
}
