/*
 * Runs an RTSP session over the TCP connection inherited from TcpRtspSession, using an
 * RtspTrackParser2 as its State. The constructor fills that state from the session options. Each
 * Parse...Response override first lets the base class accept the response, then passes the same
 * text to one State method, so a step fails if either check fails. ReceiveMedia builds one
 * StreamSettings for each media kind that State.SecondaryStreamType selects and hands the list to
 * an RtspFrameReader2 that reads frames from the TCP stream.
 */
using Gardalor.Config;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class InterleavedRtspSession : TcpRtspSession
{
    public InterleavedRtspSession(string manufacturer, string firmwareVersion, NetworkStreamType streamType, string host, int port, string path, bool useTcpTransport, bool useRtcp, bool realTimeMode, bool useUdp, bool alternativeMode, bool useSecureChannel, bool allowRetry)
            : base(manufacturer, firmwareVersion, streamType, host, port, path, useTcpTransport, allowRetry)
    {
        // State is replaced with an RtspTrackParser2 before any property is set, and ReceiveMedia
        // later casts State back to this type to read the config bytes.
        State = new RtspTrackParser2();
        State.IsAuthenticated = false;
        State.Manufacturer = manufacturer;
        State.FirmwareVersion = firmwareVersion;
        State.UseRtcp = useRtcp;
        State.UseSecureChannel = useSecureChannel;
        State.UseUdp = useUdp;
        State.PrimaryStreamType = streamType;
        State.IsRealTimeMode = realTimeMode;
        State.Context = default(ProcessingState);
        State.AlternativeMode = alternativeMode;
        State.ServerVersion = string.Format("rtsp://{0}:{1}{2}", host, port, StreamPath);
    }

    protected override bool ParseOptionsResponse(string response)
    {
        // Only the base check runs here, and the override adds no parsing of its own.
        if (!base.ParseOptionsResponse(response)) return false;
        return true;
       }

    protected override bool ParseDescribeResponse(string response)
    {
        // State.CheckCredentials sees only responses the base class accepted, and its result
        // becomes the step's result; the setup overrides below follow the same gate.
        if (!base.ParseDescribeResponse(response)) return false;
        return State.CheckCredentials(response, false);
    }

    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response)) return false;
        return State.SendRequest(response, false);
    }

    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response)) return false;
        return State.ReadResponse(response, false);
    }

    protected override bool ParseSetupMetadataResponse(string response)
    {
        if (!base.ParseSetupMetadataResponse(response)) return false;
        return State.Reconnect(response, false);
    }

    public override void ReceiveMedia(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio, Action<byte[], bool> onMetadata, Action<byte[]> onPacket, CancellationToken cancellationToken)
    {
        List<StreamSettings> streams = new List<StreamSettings>();
        // Video is set up for video-only and for the three combinations that include video.
        if (this.State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || this.State.SecondaryStreamType == NetworkStreamType.VideoOnly || this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata || this.State.SecondaryStreamType == NetworkStreamType.VideoAndMetadata)
        {
            // int.Parse turns State.Host and State.UserName into the first two StreamSettings
            // values and throws if either is null or not an integer; only the video stream gets
            // the H264 frame start bytes.
            var videoSettings = new StreamSettings(int.Parse(this.State.Host), int.Parse(this.State.UserName), this.State.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264), false,
                onVideo, onPacket);
            streams.Add(videoSettings);
            // Before any frame is read, both config byte arrays held by the RtspTrackParser2 are
            // passed to onVideo with the flag set to true.
            onVideo((this.State as RtspTrackParser2).VideoConfigBytes, true);
            onVideo((this.State as RtspTrackParser2).AudioConfigBytes, true);
        }
        // Audio is set up for video-and-audio, video-and-audio-and-metadata or audio-only.
        if (this.State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata || this.State.SecondaryStreamType == NetworkStreamType.AudioOnly)
        {
            var audioSettings = new StreamSettings(int.Parse(this.State.Cookie), int.Parse(this.State.Nonce), this.State.AudioPayloadType, null, false, onAudio, onPacket);
            streams.Add(audioSettings);
        }
        if (this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata || this.State.SecondaryStreamType == NetworkStreamType.VideoAndMetadata)
        {
            var metadataSettings = new StreamSettings(int.Parse(this.State.Realm), int.Parse(this.State.Vendor), this.State.MetadataPayloadType, null, false, onMetadata, onPacket);
            streams.Add(metadataSettings);
        }

        if (streams.Count > 0)
        {
            // The same TCP stream is passed as both stream arguments, so media is read from the
            // RTSP connection itself, and ReceiveMedia returns only after ReceiveFrames does.
            var reader = new RtspFrameReader2(TcpConnection.GetStream(), TcpConnection.GetStream(), streams, this.State);
            reader.ReceiveFrames(cancellationToken);
            return;
        }
        
        // This is reached when SecondaryStreamType matches none of the listed values and no stream
        // was added.
        throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
