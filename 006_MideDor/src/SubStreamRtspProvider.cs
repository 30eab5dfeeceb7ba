/*
 * Builds the rtsp URL for a camera stream from the configured address, replacing the path with
 * "/sub" and the port with the camera-reported RTSP port only for secondary streams. Process fills
 * the shared camIpAddr, controlPort and camStreamPart fields before GetSubPath runs, and
 * GetCamPort relies on camIpAddr already being set. Other stream types keep the path and port
 * parsed from the address.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Drawing;
using Basic.Utils.Math;
using Basic.Utils.Network;

//http://192.168.0.90/cgi-bin/Param.cgi?action=list&group=rtp.rtspport
//rtsp://192.168.0.90:554/sub
public class SubStreamRtspProvider : RtspStreamBase2
{
	public SubStreamRtspProvider(ConnectionParameters conParams, SubStreamParameters subParams) : 
		base(conParams, subParams)
	{
		IsDataStreaming = true;
		UseParametersFromCamera = false;
		IsVideoTimestampSupport = false;
	}

	protected override bool Process(System.Threading.CancellationToken token)
	{
		camIpAddr = NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.Address, conParams.Address);
		controlPort = int.Parse(NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.Port, "554"));
		camStreamPart = NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.ExtendedInfo, string.Empty);
		
		if (subParams.StreamType == StreamTypes.Secondary)
			camStreamPart = GetSubPath();

		connString = String.Format("rtsp://{0}:{1}{2}", camIpAddr, controlPort, camStreamPart);
		return base.Process(token);
	}

	protected override string GetMainPath()
	{
		// Process never calls this; a primary stream keeps the path from the address.
		return null;
	}

	protected override string GetSubPath()
	{
		GetCamPort();
		return "/sub";
	}

	void GetCamPort()
	{
		// The query goes to camIpAddr alone, without the configured port, so it uses HTTP's
		// default port 80.
		var portResp = CameraHttpClient3.SimpleHTTPGET(CameraCredentials, string.Format("http://{0}{1}", camIpAddr, "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"));
		// A reply that does not parse keeps controlPort.
		int reportedPort;
		if (int.TryParse(portResp["rtp.rtspport"], out reportedPort))
			controlPort = reportedPort;
	}

	#region Настройка камеры

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		System.Net.NetworkCredential creds = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
		string camIpAddr = NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.Address, conParams.Address);
		int camHttpPort = int.Parse(NetworkAddressHelper.ParseIpPort(conParams.Address, AddressPart.Port, "80"));
	}

	#endregion
}
