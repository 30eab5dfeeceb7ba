using System.Threading;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;
using ByteArrayHelper = MideDor.DevCon.CNB.Basic.RTP.ChunkAssembler;

/// <summary>
/// 006 MelradexPlugin.cs maps the STC-IPM3095A's main and secondary MJPEG and MPEG-4 streams to it; the type's streams go
/// over TCP. The IPM camera's video over the vendor's B2 session, as its sister drivers MelradexCameraStream and
/// CameraStreamProvider7 (006 FullStreamCam.*ForIpmCamera.cs) take it: the data port asked at
/// /cgi-bin/cmd/system?PORT_VIDEO on the address' HTTP port (80 if none), a video-only session, its MJPEG blocks (payload
/// type 4) pushed as JPEG frames or its MPEG-4 blocks (type 1) parsed into frames, by the stream's format.
/// </summary>
public class VideoSubStream : Mpeg4FrameProvider4
{
    private B2StreamClient cameraClient;

    public VideoSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
    }

    private bool IsMjpeg => subParams.StreamFormat == VideoStreamFormats.MJpeg;

    protected override bool StartStreaming(CancellationToken token)
    {
        base.StartStreaming(token);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        port = int.Parse(GetDataPort());

        cameraClient = new B2StreamClient(Credentials2, host, port, conParams.IsNarrow, B2StreamType.VideoOnly,
            IsMjpeg ? "4" : "1", conParams.IsIpv6Enabled);
        return cameraClient.OpenSession();
    }

    protected override string GetDataPort()
    {
        string response = CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", host, port));
        return ResponseParser.GetFieldValue(response, "=", new char[] { '\'' }, new char[] { '\'' });
    }

    protected override string GetAlternateUrl()
    {
        return null;
    }

    protected override void StartReceiving(CancellationToken token)
    {
        cameraClient.StartReceiving(OnVideoData, null, token);
    }

    protected override void ReleaseClient()
    {
        if (cameraClient != null)
        {
            cameraClient.CloseConnection();
            cameraClient = null;
        }
    }

    private void OnVideoData(byte[] data)
    {
        if (data == null || data.Length < 2)
            return;

        if (!IsMjpeg)
        {
            foreach (var buffer in ByteArrayHelper.SplitByDelimiter(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Mpeg4)))
                if (buffer.Length > 0)
                    mpeg4Parser.ProcessBuffer(buffer, 0, buffer.Length, StreamId, ref FrameTimestamp);
        }
        else if (data[0] == 0xFF && data[1] == 0xD8)
        {
            var frame = new RawMJPEGFrame();
            PublishRawFrame(frame);
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
            PushFrame(frame);
        }
    }
}
