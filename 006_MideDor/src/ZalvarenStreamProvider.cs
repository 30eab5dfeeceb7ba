/*
 * Connects the Zalvaren provider by parsing host, port and path from the address and choosing
 * stream path "0" for the main stream or "1" for the extra one. It then builds a `ZalvarenStream`
 * in video-and-audio or video-only mode, depending on whether sound is enabled. The base class's
 * `PlaybackLoop` reads from the `ActiveStream` assigned here, and `OnStopping` stops and releases
 * it.
 */
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.ZalvarenPro.Core;

public class ZalvarenStreamProvider : StreamProviderBase9
{
	public ZalvarenStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool Connect(CancellationToken token)
	{
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		// The port defaults to "80", and a non-numeric port makes `int.Parse` throw before any
		// connection attempt.
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		Path2 = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, string.Empty);
		// Stream types other than `Main` and `Extra` leave the path empty.
		string zalvarenStreamType = string.Empty;
		if (subParams.StreamType == StreamTypes.Main)
		{
			zalvarenStreamType = GetPrimaryPath();
		}
		else if (subParams.StreamType == StreamTypes.Extra)
		{
			zalvarenStreamType = GetSecondaryPath();
		}
		// Audio is requested from the device only when sound is on, which matches the base class
		// dropping audio chunks when it is off.
		if (conParams.IsSoundOn)
		{
			ActiveStream = new ZalvarenStream(Credentials2, host, port, zalvarenStreamType, base.GetTimeout(), ZalvarenStreamType.VideoAndAudio, conParams.IsIpv6Enabled);
		}
		else
		{
			ActiveStream = new ZalvarenStream(Credentials2, host, port, zalvarenStreamType, base.GetTimeout(), ZalvarenStreamType.VideoOnly, conParams.IsIpv6Enabled);
		}
		// The connection result is returned as is, and `ActiveStream` stays assigned even if
		// `Connect` returns false.
		return ActiveStream.Connect();
	}

	protected override void OnStopping()
	{
		// Clearing the field after `Stop` prevents a second stop call on the same stream.
		if (ActiveStream != null)
		{
			ActiveStream.Stop();
			ActiveStream = null;
		}
	}

	protected override string GetPrimaryPath()
	{
		return "0";
	}

	protected override string GetSecondaryPath()
	{
		return "1";
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
		string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
	}
}
