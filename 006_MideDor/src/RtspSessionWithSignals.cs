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

/// <summary>
/// RTSP session that, once the video track is set up, pushes the parser's SPS and PPS bytes to the
/// video callback before any received frame.
/// </summary>
public class RtspSessionWithSignals : RtspConnectionBase
{
    /// <summary>
    /// Only the host, port, path and the two base flags reach the base class; the remaining flags
    /// are stored on the session parser instead.
    /// </summary>
    public RtspSessionWithSignals(string reservedTextB, string reservedTextC, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool baseFlag, bool reservedFlagC, bool reservedFlagB, bool readyFlag, bool reservedFlagD, bool configPresent, bool secondBaseFlag)
		: base(reservedTextB, reservedTextC, streamType, host, port, path, baseFlag, secondBaseFlag)
    {
        // The parser must be created before the flag assignments below, and StartReceiving later
        // casts it back to RtspTransportParser.
        SessionInfo = new RtspTransportParser();
        SessionInfo.ReservedFlagA = false;
        SessionInfo.ReservedTextB = reservedTextB;
        SessionInfo.ReservedTextC = reservedTextC;
        SessionInfo.ReservedFlagC = reservedFlagC;
        SessionInfo.ConfigPresent = configPresent;
        SessionInfo.ReadyFlag = readyFlag;
        SessionInfo.RequestedStreamType = streamType;
        SessionInfo.ReservedFlagB = reservedFlagB;
        SessionInfo.StreamState = default(RtcpFlags);
        SessionInfo.ReservedFlagD = reservedFlagD;
        SessionInfo.ContentBase = string.Format("rtsp://{0}:{1}{2}", (object)host, (object)port, (object)this.Path);
    }

    protected override bool ValidateOptionsResponse(string response)
    {
        if (!base.ValidateOptionsResponse(response))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The base check runs first, so the SDP is parsed only for a reply the base class accepts; a
    /// parse failure rejects the DESCRIBE.
    /// </summary>
    protected override bool ValidateDescribeResponse(string response)
    {
        if (!base.ValidateDescribeResponse(response))
        {
            return false;
        }
        return SessionInfo.ParseMediaDescription(response, false);
    }

    protected override bool ValidateSetupVideoResponse(string response)
    {
        if (!base.ValidateSetupVideoResponse(response))
        {
            return false;
        }
        return SessionInfo.ParseSessionHeaders(response, false);
    }

    protected override bool ValidateSetupAudioResponse(string response)
    {
        if (!base.ValidateSetupAudioResponse(response))
        {
            return false;
        }
        return SessionInfo.ParseInterleavedChannels(response, false);
    }

    protected override bool ValidateSetupMetadataResponse(string response)
    {
        if (!base.ValidateSetupMetadataResponse(response))
        {
            return false;
        }
        return SessionInfo.ParseClientPortChannels(response, false);
    }

    /// <summary>
    /// Builds one receive track per negotiated media kind and starts a single receiver on the
    /// connection stream; throws if no track applies.
    /// </summary>
    public override void StartReceiving(System.Action<byte[], bool> onVideo, System.Action<byte[], bool> onAudio, System.Action<byte[], bool> onMetadata, System.Action<byte[]> onPacket)
    {
        var tracks = new System.Collections.Generic.List<OutgoingRtpPacket>();
        if (this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
        {
            // Channel texts come from the SETUP replies; Convert.ToByte throws on null-free
            // non-numeric text or values above 255.
            var videoPacket = new OutgoingRtpPacket(System.Convert.ToByte(this.SessionInfo.RtpChannelText), System.Convert.ToByte(this.SessionInfo.RtcpChannelText), this.SessionInfo.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.JPEG), false, onVideo, onPacket);
            tracks.Add(videoPacket);
            // SPS goes before PPS so the consumer has both parameter sets ahead of the first
            // frame; both are flagged true.
            onVideo.Invoke(((RtspTransportParser)this.SessionInfo).SpsBytes, true);
            onVideo.Invoke(((RtspTransportParser)this.SessionInfo).PpsBytes, true);
        }
        if (this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly)
        {
            var audioPacket = new OutgoingRtpPacket(System.Convert.ToByte(this.SessionInfo.SecondRtpChannelText), System.Convert.ToByte(this.SessionInfo.SecondRtcpChannelText), this.SessionInfo.AudioPayloadType, null, false, onAudio, onPacket);
            tracks.Add(audioPacket);
        }
        if (this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
        {
            var metadataPacket = new OutgoingRtpPacket(System.Convert.ToByte(this.SessionInfo.ThirdRtpChannelText), System.Convert.ToByte(this.SessionInfo.ThirdRtcpChannelText), this.SessionInfo.MetadataPayloadType, null, false, onMetadata, onPacket);
            tracks.Add(metadataPacket);
        }
        // An unrecognised negotiated stream type leaves the list empty and ends in the exception
        // below rather than a receiver with no tracks.
        if (tracks.Count > 0)
        {
            // The same network stream serves as both input and output of the receiver.
            var receiver = new RtpStreamReceiver(this.Connection.GetStream(), this.Connection.GetStream(), tracks, this.SessionInfo);
            receiver.Start();
            return;
        }
        throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
