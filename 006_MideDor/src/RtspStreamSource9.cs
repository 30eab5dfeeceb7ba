using System;
using System.Collections.Generic;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System.IO;
using System.Threading;
using Gardalor.Config;
using System.Net;

/// <summary>
/// Stream source that drives the RTSP exchange through an SdpDescriptionParser session and then
/// reads RTP packets for each track the session reports as present.
/// </summary>
public class RtspStreamSource9 : RtspConvertedStream
{
    public RtspStreamSource9(string firmwareVersion, string manufacturer,
        NetworkStreamType streamType, string host, int port, string settings, bool baseOption,
        bool isAuthenticated, bool isLoggedIn, bool isEnabled,
        bool useTrackIds, bool autoReconnect,
        bool extraOption)
        : base(firmwareVersion, manufacturer, streamType, host, port, settings, baseOption,
        isAuthenticated, isLoggedIn, isEnabled,
        useTrackIds, autoReconnect,
        extraOption)
    {
        // The session must exist before the assignments below, which copy every constructor flag
        // onto it so the parser decides tracks from the same settings as the stream.
        Session = new SdpDescriptionParser();

        Session.IsSecure = false;
        Session.FirmwareVersion = firmwareVersion;
        Session.Manufacturer = manufacturer;
        Session.IsAuthenticated = isAuthenticated;
        Session.IsEnabled = isEnabled;
        Session.AutoReconnect = autoReconnect;
        Session.TransportType = streamType;
        Session.IsLoggedIn = isLoggedIn;

        // Options start cleared; TryLogin sets HasVideo, HasAudio and IsPending from what the
        // description actually contains.
        Session.Options = default(FlagSet);

        Session.UseTrackIds = useTrackIds;

        // Initial request address; TryLogin replaces it with Content-Base when the DESCRIBE reply
        // carries one.
        Session.Location = string.Format("rtsp://{0}:{1}{2}", host, port, Path);
    }

    protected override bool IsOptionsResponseValid(string response)
    {
        if (!base.IsOptionsResponseValid(response))
        {
            return false;
        }
        
        return true;
    }

    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }
        
        // The DESCRIBE reply is parsed only after the base check passes, so a rejected reply never
        // touches the session fields.
        return Session.TryLogin(response, false);
    }

    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response))
        {
            return false;
        }
        return Session.ProbeCapabilities(response, false);
    }

    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response))
        {
            return false;
        }
        return Session.OpenControlChannel(response, false);
    }

    protected override bool ParseSetupMetadataResponse(string response)
    {
        if (!base.ParseSetupMetadataResponse(response))
        {
            return false;
        }
        return Session.NegotiateTransport(response, false);
    }

    public override void StartStreaming(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio,
        Action<byte[], bool> onMetadata, Action<byte[]> onRawData, CancellationToken cancellationToken)
    {
        // One PendingFrame per track; the reader receives only the tracks collected here.
        var frames = new List<PendingFrame>();

        // Tracks follow FallbackTransportType, which TryLogin narrows to the tracks found, rather
        // than the requested stream type.
        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio || Session.FallbackTransportType == NetworkStreamType.VideoOnly ||
           Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            //VIDEO
            var videoFrame = new PendingFrame(Convert.ToByte(Session.Hostname),
                Convert.ToByte(Session.Username), Session.PayloadTypeVideo, null, false, onVideo, onRawData);
            frames.Add(videoFrame);
        }

        // Audio is read for VideoAndAudio, AudioOnly and VideoaAndAudioAndMetadata.
        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio || Session.FallbackTransportType == NetworkStreamType.AudioOnly || Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            //AUDIO
            var audioFrame = new PendingFrame(Convert.ToByte(Session.SessionKey),
                Convert.ToByte(Session.Password), Session.PayloadTypeAudio, null, false,
                onAudio, onRawData);
            frames.Add(audioFrame);
        }

        if (Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            //Meta
            var metadataFrame = new PendingFrame(Convert.ToByte(Session.DeviceModel),
                Convert.ToByte(Session.DeviceSerial), Session.PayloadTypeMetadata, null, false,
                onMetadata, onRawData);
            frames.Add(metadataFrame);
        }

        // With no track selected there is nothing to read, so the call fails instead of blocking
        // on the socket.
        if (frames.Count > 0)
        {
            // The same TCP stream is passed twice, consistent with RTP arriving over the RTSP
            // connection.
            var reader = new RtpStreamReader(tcpClient.GetStream(), tcpClient.GetStream(),
                frames, Session);

            // Blocks until the token is cancelled or the loop ends.
            reader.ReadLoop(cancellationToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
        
    }
}
