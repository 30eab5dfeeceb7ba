/*
 * RTSP frame provider for these cameras. The constructor derives the IP address and RTSP port from
 * the configured address and sets auxiliaryText for the main stream. For other streams, OpenStream
 * sets auxiliaryText itself and retries once with "/1" if the first open fails. On each video
 * chunk, OnVideoData sets the AAC audio codec's decoder config before the base handles the chunk.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using Gardalor;
using Gardalor.Data;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;
using Basic.Utils;

public class StreamWithTrackInfo : RtspFrameProvider
{
	public StreamWithTrackInfo(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
        client.UseKeepAlive = true;
        // The RTSP settings' credentials are what the requests authorize with.
        client.Login = GetAuthorizationHeader();
        client.Password = GetAuthenticationInfo();

        ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        // A missing port defaults to "80", which maps to 554; any other port gets 2000 added, so
        // 8080 becomes 10080. int.Parse throws if the port text is not a number.
        port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (port != 80)
            port += 2000;
		else port = 554;

		if (subParams.StreamType == Gardalor.StreamTypes.Main)
			auxiliaryText = conParams.IsMultiChannelServer ? "/" + conParams.ChannelNum : "/0";
	}

    protected override bool OpenStream(CancellationToken b)
    {
        if (base.subParams.StreamType == Gardalor.StreamTypes.Main)
            return base.OpenStream(b);

        if (conParams.IsMultiChannelServer)
        {
            // Channel 2 on a multi-channel server gives "/6".
            auxiliaryText = "/" + (conParams.ChannelNum + 4);
        }
        else
        {
            auxiliaryText = "/4";
        }

        if (!(base.OpenStream(b)))
        {
            auxiliaryText = "/1";
            return base.OpenStream(b);
        }

        return true;
    }

    protected string GetAuthorizationHeader()
    {
        return null;
    }

    protected string GetAuthenticationInfo()
    {
        return null;
    }

    protected override void OnVideoData(ByteDataChunk b, bool c, double e)
    {
        if (b == null) return;

        // Checked on every video chunk; the decoder config is set only when the RTP parser's audio
        // codec is an AacConfigCodec.
        var rtp = rtpParser.RtpParser.AudioCodec as AacConfigCodec;
        if (rtp != null)
        {
            rtp.DecoderConfig = "1408";
        }

        base.OnVideoData(b, c, e);
    }
}
