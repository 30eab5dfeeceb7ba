/*
 * Sets up an RTSP source whose session is an SdpDescriptionParser3 and hands the open TCP stream
 * to RtpStreamReader. Each overridden response parser runs the base parse first and then one
 * session step (TryLogin, ProbeCapabilities, OpenControlChannel or NegotiateTransport). It fails
 * as soon as either of them returns false. StartStreaming turns the session's
 * FallbackTransportType into video, audio and metadata channel entries and then blocks in the read
 * loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using global::MideDor.DevCon.SimpleIP.Basic.RTP.Core;

public class RtspSource4 : RtspParsedStream
{
    public RtspSource4(string firmwareVersion, string manufacturer, NetworkStreamType streamType, string host, int port, string path, bool useTcp, bool isAuthenticated, bool isLoggedIn, bool isEnabled, bool extendedMode, bool autoReconnect, bool reserved) : base(firmwareVersion, manufacturer, streamType, host, port, path, useTcp, isAuthenticated, isLoggedIn, isEnabled, extendedMode, autoReconnect, reserved)
    {
        // The session copies the constructor flags. IsSecure is fixed to false, so RtpStreamReader
        // sends keep-alive reports as raw bytes.
        Session = new SdpDescriptionParser3();
        Session.IsSecure = false;
        Session.FirmwareVersion = firmwareVersion;
        Session.Manufacturer = manufacturer;
        Session.IsAuthenticated = isAuthenticated;
        Session.AutoReconnect = autoReconnect;
        Session.IsEnabled = isEnabled;
        Session.TransportType = streamType;
        Session.IsLoggedIn = isLoggedIn;
        Session.Options = default(FlagSet);
        Session.ExtendedMode = extendedMode;
        // Location is built from host, port and the Path property.
        Session.Location = string.Format("rtsp://{0}:{1}{2}", host, port, Path);
    }

    /// <summary>
    /// Adds no check beyond the base result.
    /// </summary>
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

    /// <summary>
    /// Each channel entry takes two integers parsed from session strings with int.Parse, so a
    /// non-numeric value throws FormatException. It also takes the payload type, an optional
    /// prefix, a flag and the callbacks.
    /// </summary>
    public override void StartStreaming(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio, Action<byte[], bool> onMetadata, Action<byte[]> onExtension, CancellationToken cancellationToken)
    {
        List<PendingFrame> channels = new List<PendingFrame>();
        // Video is included for four transport types; only the first and the last check of the
        // metadata test overlap with this list.
        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio || Session.FallbackTransportType == NetworkStreamType.VideoOnly || Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            PendingFrame videoChannel = new PendingFrame(int.Parse(Session.Hostname), int.Parse(Session.Username), Session.PayloadTypeVideo, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.JPEG), false, onVideo, onExtension);
            channels.Add(videoChannel);
            // Before any packet is read, onVideo receives the session's video configuration bytes
            // and then its audio configuration bytes, both flagged true.
            onVideo((Session as SdpDescriptionParser3).VideoConfigBytes, arg2: true);
            onVideo((Session as SdpDescriptionParser3).AudioConfigBytes, arg2: true);
        }
        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio || Session.FallbackTransportType == NetworkStreamType.AudioOnly || Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            PendingFrame audioChannel = new PendingFrame(int.Parse(Session.SessionKey), int.Parse(Session.Password), Session.PayloadTypeAudio, null, false, onAudio, onExtension);
            channels.Add(audioChannel);
        }
        if (Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            PendingFrame metadataChannel = new PendingFrame(int.Parse(Session.DeviceModel), int.Parse(Session.DeviceSerial), Session.PayloadTypeMetadata, null, false, onMetadata, onExtension);
            channels.Add(metadataChannel);
        }
        if (channels.Count > 0)
        {
            // One network stream serves for both reading and writing. ReadLoop returns only on
            // cancellation and otherwise ends by throwing.
            RtpStreamReader reader = new RtpStreamReader(tcpClient.GetStream(), tcpClient.GetStream(), channels, Session);
            reader.ReadLoop(cancellationToken);
            return;
        }
        // Reached when the transport type matched none of the channel cases.
        throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
