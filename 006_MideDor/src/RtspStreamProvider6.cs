/*
 * Concrete stream provider. On start it parses host, port and path from the address, picks stream
 * id "0" for SubStream0 or "1" for SubStream1, and creates the ZalvarenStream client that the base
 * PlaybackLoop reads from. OnStopping disconnects and clears that client, so each start builds a
 * new one.
 */
using System.Net;
using System.Threading;
using Basic.Utils.Network;

/// <summary>
/// Provider for ZalvarenStream. It connects to stream "0" for the main stream and "1" for substream 1.
/// </summary>
public class RtspStreamProvider6 : RtspStreamBase4
{
    public RtspStreamProvider6(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OnStartingAsync(CancellationToken b)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, 80.ToString()));
        Path2 = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, string.Empty);
        // The base result is ignored, so the start succeeds or fails on MediaClient.Connect alone.
        base.OnStartingAsync(b);
        // Stream types other than SubStream0 and SubStream1 keep this empty id.
        string text = string.Empty;
        if (subParams.StreamType == Gardalor.StreamTypes.SubStream0)
        {
            text = GetMainStreamId();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.SubStream1)
        {
            text = GetSubStreamId();
        }
        // Audio is requested only when sound is on; HandleSoundChunk also drops sound in the other
        // case.
        if (conParams.IsSoundOn)
        {
            MediaClient = new ZalvarenStream(Credentials2, host, port, text, GetTimeout(), ZalvarenStreamType.VideoAndAudio, conParams.IsIpv6Enabled);
        }
        else
        {
            MediaClient = new ZalvarenStream(Credentials2, host, port, text, GetTimeout(), ZalvarenStreamType.VideoOnly, conParams.IsIpv6Enabled);
        }
        return MediaClient.Connect();
    }

    protected override void OnStopping()
    {
        if (this.MediaClient != null)
        {
            this.MediaClient.Disconnect();
            // Clearing the field makes a repeated OnStopping do nothing.
            this.MediaClient = null;
        }
    }

    protected override string GetMainStreamId()
    {
        return "0";
    }

    protected override string GetSubStreamId()
    {
        return "1";
    }

    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, 80.ToString()));
    }
}
