/*
 * Runs one RTSP session and checks each response in two layers. Each Check override first runs the
 * base check, then passes the same response text to an RtspResponseParser, which records what the
 * exchange negotiated. The constructor fills that parser with the caller's flags and the content
 * base URL. StartReceiving reads the parsed stream type, channel numbers and payload types, builds
 * one RtpChannelReceiver per track and runs an InterleavedRtpReader over the TCP connection's
 * stream. It depends on the DESCRIBE and SETUP checks having run, because those parser calls
 * supply the values it reads.
 */
using System;
using Gardalor.Config;
using Basic.Data;
using MideDor;
using MideDor.DevCon;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Runtime.CompilerServices;
using System.IO;
using System.Web;
using System.ServiceModel.Discovery;
using System.Collections.Generic;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.ServiceModel;
using MacroscopSDK;
using System.Windows;

public class RtspSessionPlain : RtspStreamClient
{
   /// <summary>
   /// Only the two texts, the stream type, host, port, path, baseFlag and secondBaseFlag reach the
   /// base constructor; the remaining flags are kept only on the parser.
   /// </summary>
   public RtspSessionPlain(string reservedTextB, string reservedTextC, MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool baseFlag, bool reservedFlagC, bool reservedFlagB, bool readyFlag, bool reservedFlagD, bool configPresent, bool secondBaseFlag)
		: base(reservedTextB, reservedTextC, streamType, host, port, path, baseFlag, secondBaseFlag)
    {
        SessionData = new RtspResponseParser();
        SessionData.HasVideoTrack = false;
        SessionData.PendingControlUrl = reservedTextB;
        SessionData.PendingMetadataName = reservedTextC;
        SessionData.KeepAliveEnabled = reservedFlagC;
        SessionData.SupportsTcpInterleaving = readyFlag;
        SessionData.RequiresConfig = configPresent;
        SessionData.RequestedStreamType = streamType;
        SessionData.HasAudioTrack = reservedFlagB;
        SessionData.Capabilities = default(TrackFlags2);
        SessionData.AllowVideoOnly = reservedFlagD;
        SessionData.ContentBaseUrl = string.Format("rtsp://{0}:{1}{2}", (object)host, (object)port, (object)this.Path);
	}

    /// <summary>
    /// Adds no check of its own and returns the base result unchanged.
    /// </summary>
    protected override bool CheckOptionsResponse(string response)
    {
        if (!base.CheckOptionsResponse(response))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A false base result returns at once, so the parser never sees a response the base rejected;
    /// each SETUP check below follows the same pattern.
    /// </summary>
    protected override bool CheckDescribeResponse(string response)
    {
        if (!base.CheckDescribeResponse(response))
        {
            return false;
        }
        return SessionData.ParseDescribeResponse(response, false);
    }

    protected override bool CheckSetupResponse(string response)
    {
        if (!base.CheckSetupResponse(response))
        {
            return false;
        }
        return SessionData.ParseSetupResponse(response, false);
    }

    protected override bool CheckSessionSetupResponse(string response)
    {
        if (!base.CheckSessionSetupResponse(response))
        {
            return false;
        }
        return SessionData.ParseAltSetupResponse(response, false);
    }

    protected override bool CheckSecondSetupResponse(string response)
    {
        if (!base.CheckSecondSetupResponse(response))
        {
            return false;
        }
        return SessionData.ParseMetaSetupResponse(response, false);
    }

    public override void StartReceiving(System.Action<byte[], bool> onVideo, System.Action<byte[], bool> onAudio, System.Action<byte[], bool> onMetadata, System.Action<byte[]> onPacket, System.Threading.CancellationToken token)
    {
        var tracks = new System.Collections.Generic.List<RtpChannelReceiver>();
        // Branches on SessionData.StreamType, not on the RequestedStreamType set in the
        // constructor; any of the four video-bearing types adds a video receiver.
        if (this.SessionData.StreamType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio || this.SessionData.StreamType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoOnly || this.SessionData.StreamType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || this.SessionData.StreamType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
        {
            // Convert.ToByte throws if a channel value cannot become a byte in 0–255; only the
            // video receiver gets the start bytes returned for VideoStreamFormats.JPEG.
            var videoPacket = new RtpChannelReceiver(System.Convert.ToByte(this.SessionData.SetupInterleavedStart), System.Convert.ToByte(this.SessionData.SetupInterleavedEnd), this.SessionData.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.JPEG), false, onVideo, onPacket);
            tracks.Add(videoPacket);
        }
        // Only VideoAndAudio and AudioOnly add an audio receiver, which uses the channels parsed
        // from the alternate SETUP response.
        if (this.SessionData.StreamType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio || this.SessionData.StreamType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.AudioOnly)
        {
            var audioPacket = new RtpChannelReceiver(System.Convert.ToByte(this.SessionData.AltSetupInterleavedStart), System.Convert.ToByte(this.SessionData.AltSetupInterleavedEnd), this.SessionData.AudioPayloadType, null, false, onAudio, onPacket);
            tracks.Add(audioPacket);
        }
        if (this.SessionData.StreamType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || this.SessionData.StreamType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
        {
            var metadataPacket = new RtpChannelReceiver(System.Convert.ToByte(this.SessionData.MetaSetupInterleavedStart), System.Convert.ToByte(this.SessionData.MetaSetupInterleavedEnd), this.SessionData.MetadataPayloadType, null, false, onMetadata, onPacket);
            tracks.Add(metadataPacket);
        }
        if (tracks.Count > 0)
        {
            // The same connection stream is passed as both stream arguments, so every receiver in
            // the list works over one TCP stream.
            var receiver = new CameraStreaming.InterleavedRtpReader(this.TcpConnection.GetStream(), this.TcpConnection.GetStream(), tracks, this.SessionData);
            receiver.ReceiveLoop(token);
            return;
        }
        // Reached only when the stream type matched none of the branches and the list stayed
        // empty.
        throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
