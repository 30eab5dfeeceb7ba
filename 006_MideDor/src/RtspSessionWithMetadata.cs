/*
 * Runs one RTSP session whose Validate overrides each run the base check first and then have an
 * RtspSessionParser5 parse the same response. The parser records the media description, session
 * headers and the interleaved channels for each track. The constructor fills that parser with the
 * caller's flags and the content base. StartReceiving uses the negotiated stream type to build one
 * OutgoingRtpPacket per track. It may also pass the parsed AudioCodecInfo to the video callback
 * before an RtpStreamReceiver is started over the connection's stream. The setup validations must
 * run first, because they fill the channel texts and payload types that StartReceiving converts.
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

public class RtspSessionWithMetadata : RtspConnectionBase
{
   /// <summary>
   /// The base constructor receives only the two texts, the stream type, host, port, path, baseFlag
   /// and secondBaseFlag; the other flags are stored only on the parser.
   /// </summary>
   public RtspSessionWithMetadata(string reservedTextB, string reservedTextC, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool baseFlag, bool reservedFlagC, bool reservedFlagB, bool readyFlag, bool reservedFlagD, bool configPresent, bool secondBaseFlag)
		: base(reservedTextB, reservedTextC, streamType, host, port, path, baseFlag, secondBaseFlag)
    {
        SessionInfo = new RtspSessionParser5();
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

    /// <summary>
    /// Adds nothing to the base check and returns its result.
    /// </summary>
    protected override bool ValidateOptionsResponse(string response)
    {
        if (!base.ValidateOptionsResponse(response))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A false base result returns immediately, so the parser is never called on a rejected
    /// response; each SETUP validation below follows the same pattern.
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

    public override void StartReceiving(System.Action<byte[], bool> onVideo, System.Action<byte[], bool> onAudio, System.Action<byte[], bool> onMetadata, System.Action<byte[]> onPacket)
    {
        var tracks = new System.Collections.Generic.List<OutgoingRtpPacket>();
        // Branches on NegotiatedStreamType, not the RequestedStreamType set in the constructor;
        // all four video-bearing types add a video track.
        if (this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
        {
            // The channel texts are strings, so Convert.ToByte throws unless each one holds an
            // integer in 0–255; the JPEG start bytes go only to the video track.
            var videoPacket = new OutgoingRtpPacket(System.Convert.ToByte(this.SessionInfo.RtpChannelText), System.Convert.ToByte(this.SessionInfo.RtcpChannelText), this.SessionInfo.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.JPEG), false, onVideo, onPacket);
            tracks.Add(videoPacket);
            // AudioCodecInfo is sent only when it is non-null and longer than 4 bytes; an array of
            // 4 bytes or fewer is skipped. It goes to onVideo with true before the receiver
            // starts.
            if (((RtspSessionParser5)this.SessionInfo).AudioCodecInfo != null && ((RtspSessionParser5)this.SessionInfo).AudioCodecInfo.Length > 4)
            {
                onVideo.Invoke(((RtspSessionParser5)this.SessionInfo).AudioCodecInfo, true);
            }
        }
        // VideoAndAudio, AudioOnly and VideoaAndAudioAndMetadata add an audio track on the second
        // channel pair.
        if (this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
        {
            var audioPacket = new OutgoingRtpPacket(System.Convert.ToByte(this.SessionInfo.SecondRtpChannelText), System.Convert.ToByte(this.SessionInfo.SecondRtcpChannelText), this.SessionInfo.AudioPayloadType, null, false, onAudio, onPacket);
            tracks.Add(audioPacket);
        }
        // The metadata track uses the third channel pair.
        if (this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || this.SessionInfo.NegotiatedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
        {
            var metadataPacket = new OutgoingRtpPacket(System.Convert.ToByte(this.SessionInfo.ThirdRtpChannelText), System.Convert.ToByte(this.SessionInfo.ThirdRtcpChannelText), this.SessionInfo.MetadataPayloadType, null, false, onMetadata, onPacket);
            tracks.Add(metadataPacket);
        }
        if (tracks.Count > 0)
        {
            // Both stream arguments are the same connection stream, so all tracks share one TCP
            // stream; Start takes no cancellation token.
            var receiver = new RtpStreamReceiver(this.Connection.GetStream(), this.Connection.GetStream(), tracks, this.SessionInfo);
            receiver.Start();
            return;
        }
        // Thrown only when no branch matched and the track list is empty.
        throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
