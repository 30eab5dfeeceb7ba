/*
 * Connects an RTSP-over-TCP session to RTP reception. The constructor passes its arguments to the
 * base client and also copies them into a new StreamSettings object held in RtspMethods. Each
 * Handle*Response override first runs the base handler, and only if that succeeds does it let
 * RtspMethods parse the same reply text. This fills in the stream type, interleaved channel
 * numbers and payload types. StartReceiving must run after those replies have been handled,
 * because it builds one MediaTrack per detected media kind from those values and hands them to an
 * RtpReceiver2 reading the connection's stream.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using Gardalor;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System.IO;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspStreamReceiver3 : RtspOverTcpClient2
{
    /// <summary>
    /// The settings object is rebuilt from the constructor arguments rather than read back from the
    /// base, so the handlers and StartReceiving use these copies.
    /// </summary>
    public RtspStreamReceiver3(string userName, string password, MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType streamType, string host, int port, string channel, bool secure, bool keepAlive, bool changeProjection, bool useArchive, bool includeTrackId, bool hasConfig, bool reconnect) :
        base(userName, password, streamType, host, port, channel, secure, keepAlive, changeProjection, useArchive, includeTrackId, hasConfig, reconnect)
    {
        RtspMethods = new StreamSettings();
        RtspMethods.IsPrepared = false;
        RtspMethods.UserName = userName;
        RtspMethods.Password = password;
        RtspMethods.KeepAlive = keepAlive;
        RtspMethods.UseArchive = useArchive;
        RtspMethods.HasConfig = hasConfig;

        RtspMethods.RequestedStreamType = streamType;

        RtspMethods.ChangeProjection = changeProjection;

        RtspMethods.StreamFlags = new FrameBuffer();
        RtspMethods.IncludeTrackId = includeTrackId;
        RtspMethods.ContentBase = Path == "" ? string.Format("rtsp://{0}:{1}", host, port) : string.Format("rtsp://{0}:{1}{2}", host, port, Path);
    }
          

    /// <summary>
    /// Returns exactly what the base returns, with no extra parsing of the OPTIONS reply.
    /// </summary>
    protected override bool HandleOptionsResponse(string b)
    {
        if (!base.HandleOptionsResponse(b))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The same chain is used by all four handlers below: a false result from the base stops the
    /// chain before RtspMethods sees the reply, so its fields stay unchanged.
    /// </summary>
    protected override bool HandleDescribeResponse(string b)
    {
        if (!base.HandleDescribeResponse(b))
            return false;
        return RtspMethods.ParseSdpMedia(b, false);
    }

    protected override bool HandleSetupResponse(string b)
    {
        if (!base.HandleSetupResponse(b))
            return false;
        return RtspMethods.ParseSetupResponse(b, false);
    }

    protected override bool HandleChannelsResponse(string b)
    {
        if (!base.HandleChannelsResponse(b))
            return false;
        return RtspMethods.ParseChannelIdentifiers(b, false);
    }

    protected override bool HandleTransportResponse(string b)
    {
        if (!base.HandleTransportResponse(b))
            return false;
        return RtspMethods.ParseInterleavedChannels(b, false);
    }

    /// <summary>
    /// Video frames go to b, audio to c and metadata to e, while f is handed to every track that
    /// gets created.
    /// </summary>
    public override void StartReceiving(System.Action<byte[], bool> b, System.Action<byte[], bool> c, System.Action<byte[], bool> e, System.Action<byte[]> f)
    {
        List<MediaTrack> m = new List<MediaTrack>();

        if (RtspMethods.DetectedStreamType == NetworkStreamType.VideoAndAudio ||
            RtspMethods.DetectedStreamType == NetworkStreamType.VideoOnly ||
            RtspMethods.DetectedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata ||
            RtspMethods.DetectedStreamType == NetworkStreamType.VideoAndMetadata)
        {
            // Convert.ToByte throws OverflowException for a channel number above 255 or below 0,
            // so channel values out of byte range abort the start.
            MediaTrack videotrack = new MediaTrack(Convert.ToByte(RtspMethods.VideoRtpChannel), Convert.ToByte(RtspMethods.VideoRtcpChannel), RtspMethods.VideoPayloadType, null, false, b, f);
            m.Add(videotrack);
        }

        if (RtspMethods.DetectedStreamType == NetworkStreamType.VideoAndAudio ||
           RtspMethods.DetectedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata ||
           RtspMethods.DetectedStreamType == NetworkStreamType.AudioOnly)
        {
            MediaTrack audiotrack = new MediaTrack(Convert.ToByte(RtspMethods.AudioRtpChannel), Convert.ToByte(RtspMethods.AudioRtcpChannel), RtspMethods.AudioPayloadType, null, false, c, f);
            m.Add(audiotrack);
        }

        if (RtspMethods.DetectedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata ||
           RtspMethods.DetectedStreamType == NetworkStreamType.VideoAndMetadata)
        {
            MediaTrack metadatatrack = new MediaTrack(Convert.ToByte(RtspMethods.MetadataRtpChannel), Convert.ToByte(RtspMethods.MetadataRtcpChannel), RtspMethods.MetadataPayloadType, null, false, e, f);
            m.Add(metadatatrack);
        }

        // A detected type that matches none of the three checks above leaves the list empty and
        // ends in the exception.
        if (m.Count > 0)
        {
            // The connection's stream is passed in both of the first two arguments, together with
            // the track list and the shared settings.
            RtpReceiver2 getTracks = new RtpReceiver2(RtspConnection2.GetStream(), RtspConnection2.GetStream(), m, RtspMethods);
            getTracks.StartReceiving();
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }

    }


}
