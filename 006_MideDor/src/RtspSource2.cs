/*
 * Starts an RTSP session whose parsing state lives in an RtspResponseParser10 kept in SessionData
 * and filled from the constructor's flags. Each Check*Response override runs the base check first
 * and, for the DESCRIBE and setup replies, hands the reply text to a matching Parse* method on
 * SessionData. StartReceiving should come after those replies are parsed, because it reads their
 * stream type, interleaved channels and payload types. It builds one RtpChannelReceiver per track
 * the stream type includes, then passes them to an InterleavedRtpReader that reads the two
 * connections' streams.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType;

public class RtspSource2 : DistributionNative
{
    public RtspSource2(string DescrFormat, string sourceID, RtspStreamType type, string serverAddress, int serverPort, string resourcePath, bool sendOptionsCommand, bool keepAlive, bool hasAudio, bool supportsTcpInterleaving, bool hasMetadata, bool requiresConfig, bool isDebugOutput)
        : base(DescrFormat, sourceID, type, serverAddress, serverPort, resourcePath, sendOptionsCommand, isDebugOutput)
    {
        // SessionData gets this parser type before any property is set, so the
        // RtspResponseParser10 casts in StartReceiving hold as long as it is not replaced.
        SessionData = new RtspResponseParser10();

        // The video flag is always true, while the audio and metadata flags follow hasAudio and
        // hasMetadata.
        SessionData.HasVideoTrack = true;
        SessionData.PendingControlUrl = DescrFormat;
        SessionData.PendingMetadataName = sourceID;
        SessionData.KeepAliveEnabled = keepAlive;
        SessionData.RequiresConfig = requiresConfig;
        SessionData.SupportsTcpInterleaving = supportsTcpInterleaving;
        SessionData.RequestedStreamType = type;
        SessionData.HasAudioTrack = hasAudio;
        SessionData.Capabilities = new TrackFlags2();
        SessionData.HasMetadataTrack = hasMetadata;
        SessionData.ContentBaseUrl = string.Format("rtsp://{0}:{1}{2}", serverAddress, serverPort, Path);
    }

    /// <summary>
    /// The result is always the base result, with no extra parsing of the OPTIONS reply.
    /// </summary>
    protected override bool CheckOptionsResponse(string File)
    {
        if (!base.CheckOptionsResponse(File))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A failed base check returns false without parsing; the three setup overrides below follow
    /// the same order, each with its own Parse* method.
    /// </summary>
    protected override bool CheckDescribeResponse(string File)
    {
        if (!base.CheckDescribeResponse(File))
        {
            return false;
        }
        return SessionData.ParseDescribeResponse(File, true);
    }

    protected override bool CheckSetupResponse(string File)
    {
        if (!base.CheckSetupResponse(File))
        {
            return false;
        }
        return SessionData.ParseSetupResponse(File, true);
    }

    protected override bool CheckSessionSetupResponse(string File)
    {
        if (!base.CheckSessionSetupResponse(File))
        {
            return false;
        }
        return SessionData.ParseAltSetupResponse(File, true);
    }

    protected override bool CheckSecondSetupResponse(string File)
    {
        if (!base.CheckSecondSetupResponse(File))
        {
            return false;
        }
        return SessionData.ParseMetaSetupResponse(File, true);
    }

    public override void StartReceiving(Action<byte[], bool> CmdSender, Action<byte[], bool> dataSenderVideo, Action<byte[], bool> dataSenderAudio, Action<byte[]> filesSender, CancellationToken token)
    {
        List<RtpChannelReceiver> list = new List<RtpChannelReceiver>();

        // get video data merged with audio if need
        if (SessionData.StreamType == RtspStreamType.VideoAndAudio || SessionData.StreamType == RtspStreamType.VideoOnly || SessionData.StreamType == RtspStreamType.VideoaAndAudioAndMetadata || SessionData.StreamType == RtspStreamType.VideoAndMetadata)
        {
            // Uses the first setup's channel pair; Convert.ToByte throws OverflowException if a
            // channel number falls outside 0–255.
            RtpChannelReceiver rtpReceiver = new RtpChannelReceiver(Convert.ToByte(SessionData.SetupInterleavedStart), Convert.ToByte(SessionData.SetupInterleavedEnd), SessionData.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.JPEG), false, CmdSender, filesSender);
            list.Add(rtpReceiver);

            // SPS and then PPS go out through CmdSender before any RTP data is read.
            CmdSender(((RtspResponseParser10)SessionData).SpsBytes, true);
            CmdSender(((RtspResponseParser10)SessionData).PpsBytes, true);
        }

        // get audio data if need
        if (SessionData.StreamType == RtspStreamType.VideoAndAudio || SessionData.StreamType == RtspStreamType.AudioOnly || SessionData.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // Audio uses the channel pair from the alternate setup reply and passes no frame start
            // bytes.
            RtpChannelReceiver rtpReceiver = new RtpChannelReceiver(Convert.ToByte(SessionData.AltSetupInterleavedStart), Convert.ToByte(SessionData.AltSetupInterleavedEnd), SessionData.AudioPayloadType, null, false, dataSenderVideo, filesSender);
            list.Add(rtpReceiver);
        }

        // get meta data if need
        if (SessionData.StreamType == RtspStreamType.VideoAndMetadata || SessionData.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // Metadata uses the channel pair from the metadata setup reply.
            RtpChannelReceiver rtpReceiver = new RtpChannelReceiver(Convert.ToByte(SessionData.MetaSetupInterleavedStart), Convert.ToByte(SessionData.MetaSetupInterleavedEnd), SessionData.MetadataPayloadType, null, false, dataSenderAudio, filesSender);
            list.Add(rtpReceiver);
        }

        // The list is empty only when StreamType matches none of the values checked above.
        if (list.Count > 0)
        {
            // ReceiveLoop runs on the calling thread, so StartReceiving returns only when that
            // loop returns.
            CameraStreaming.InterleavedRtpReader streamReader = new CameraStreaming.InterleavedRtpReader(_requestClient.GetStream(), PostConnection.GetStream(), list, SessionData);
            streamReader.ReceiveLoop(token);
        }
        else
        {
            // The message reads "Failed to start receiving data over RTSP".
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
