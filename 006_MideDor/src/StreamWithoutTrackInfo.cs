/*
 * Sets the same address, port, auxiliaryText fallback and AAC decoder config handling as
 * StreamWithTrackInfo, but does not assign client.Login or client.Password.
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

public class StreamWithoutTrackInfo : RtspFrameProvider
{
	public StreamWithoutTrackInfo(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
        client.UseKeepAlive = true;

        ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        // A missing port defaults to "80" and becomes 554; any other port gets 2000 added, so 8554
        // becomes 10554.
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
            // With channel 1 on a multi-channel server, the first attempt uses "/5".
            auxiliaryText = "/" + (conParams.ChannelNum + 4);
        }
        else
        {
            auxiliaryText = "/4";
        }

        // Only one retry is made: if opening with "/1" also fails, that result is returned.
        if (!(base.OpenStream(b)))
        {
            auxiliaryText = "/1";
            return base.OpenStream(b);
        }

        return true;
    }
    protected override void OnVideoData(ByteDataChunk b, bool c, double e)
    {
        if (b == null) return;

        // Runs on every video chunk, and the decoder config is assigned only when the audio codec
        // is an AacConfigCodec.
        var rtp = rtpParser.RtpParser.AudioCodec as AacConfigCodec;
        if (rtp != null)
        {
            rtp.DecoderConfig = "1408";
        }

        base.OnVideoData(b, c, e);
    }
}
