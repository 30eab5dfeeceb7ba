/*
 * Receives a camera stream over RTSP and routes its payloads by media kind. OpenStream picks which
 * media to request from the connection settings, runs the H.264 base reset and builds and connects
 * the client. PlaybackLoop then hands the client one callback per media kind. Video payloads are
 * split into NAL units for the inherited assembler. Audio payloads are turned into codec-specific
 * sound frames using the session's audio decoder config. ClearSources closes the client so a later
 * OpenStream can build a new one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using MideDor.DevCon.IPc.Basic;
using MideDor.DevCon.IPc.Basic.RTP.Core;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Basic;
using Basic.Deprecated;
// Its client RtspStreamSource8 (out, on the out TcpRtspClient5) is the built Acumen RtspSourceWithInit: the same 13
// arguments, session set-up and SPS/PPS handed on first (as such a source is joined in RtspFrameSource.cs).
using RtspStreamSource8 = RtspSourceWithInit;
using RtspStreamType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType;
using ParameterParser = TextParser;

/// <summary>
/// The flags below are read only when OpenStream builds the client, so changing them takes effect
/// at the next open.
/// </summary>
public abstract class RtspFrameProviderBase : H264FrameProviderBase2 {
    protected bool isSyncEnabled;
    protected RtspClientBase14 rtspClient;
    protected bool sendRtcpReports = true;
    protected bool isKeepAliveEnabled = true;
    protected bool isRtpOverTcp = true;
    protected bool isSessionRenewable = true;
    /// <summary>
    /// One G711 decoder instance serves every audio packet of this provider, across stream
    /// reopenings.
    /// </summary>
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { 
    }

    
    protected override bool OpenStream(CancellationToken cancellationToken) {
        RtspStreamType streamType = RtspStreamType.None;
        if (conParams.IsSoundOn) {
            streamType = RtspStreamType.VideoAndAudio;
        } else {
            streamType = RtspStreamType.VideoOnly;
        }
        // Camera motion detection adds metadata to the chosen kind: sound on gives
        // VideoaAndAudioAndMetadata, sound off gives VideoAndMetadata.
        if (conParams.IsCamMDEnabled) {
            if (streamType == RtspStreamType.VideoAndAudio) {
                streamType = RtspStreamType.VideoaAndAudioAndMetadata;
            } else {
                streamType = RtspStreamType.VideoAndMetadata;
            }
        }        
        // The base call resets the assembler and StreamId before the client exists, so the first
        // frames are already tagged with the new identity; its return value is not checked.
        base.OpenStream(cancellationToken);
        try {
            rtspClient = new RtspStreamSource8(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, isKeepAliveEnabled, isSyncEnabled, sendRtcpReports, isSessionRenewable, isRtpOverTcp, conParams.IsIpv6Enabled);
            return rtspClient.Connect();
        } catch (Exception ex) {
            Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Nulling the reference after closing makes a second call a no-op; exceptions from
    /// CloseConnections reach the caller unchanged.
    /// </summary>
    protected override void ClearSources() {
        try {
            if (rtspClient != null) {
                rtspClient.CloseConnections();
                rtspClient = null;
            }
        } catch (System.Exception) {
            throw;
        }
    }

    /// <summary>
    /// Requires a successful OpenStream, since rtspClient is dereferenced without a null check.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken) {
        rtspClient.StartReceiving(HandleVideoPayload, HandleAudioPayload, HandleMetadataPayload, HandleEventPayload, cancellationToken);
    }

    protected virtual void HandleVideoPayload(byte[] payload, bool isMarker) {
        if (payload == null || payload.Length == 0) {
            return;
        }
        // The payload is cut before each H.264 start code, so each list entry should hold one NAL
        // unit with its start code.
        List<byte[]> units = RtpPacketBuffer2.SplitBeforeDelimiter(payload, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (units.Count > 0) {
            // Every unit except the last is passed with marker false, so only the last unit of a
            // packet can close a frame. For three units, the first two get false and the third
            // gets isMarker.
            for (int i = 0; i < units.Count - 1; i++) {
                // startTicks is passed by reference, so the assembler can update the shared tick
                // value across calls.
                frameAssembler.ProcessNalUnit(units[i], 0, units[i].Length, false, StreamId , ref startTicks);
            }
            frameAssembler.ProcessNalUnit(units[units.Count - 1], 0, units[units.Count - 1].Length, isMarker, StreamId, ref startTicks);
        }
    }

    protected virtual void HandleAudioPayload(byte[] payload, bool isMarker) {
        if (payload == null || payload.Length == 0) {
            return;
        }
        // The config begins with a four-byte name length, read in machine byte order by
        // BitConverter. The encoding name follows in UTF-8, and the rest is a parameter text.
        int nameLength = BitConverter.ToInt32(rtspClient.Session.AudioDecoderConfig, 0);         
        string encodingName = Encoding.UTF8.GetString(rtspClient.Session.AudioDecoderConfig, 4, nameLength).Trim();
        RawSoundFrame frame = null;
        // Encoding names are compared case-insensitively, and the config is parsed again for every
        // audio packet.
        if (String.Compare(encodingName, EncodingFormats.MPEG4GenericAudio.ToString(), true) == 0) {
            string parameters = Encoding.ASCII.GetString(rtspClient.Session.AudioDecoderConfig, 4 + nameLength, rtspClient.Session.AudioDecoderConfig.Length - 4 - nameLength);
            // config is read as hexadecimal. It and the three length fields are parsed with
            // Int32.Parse, which throws if the text is not a valid number.
            int config = Int32.Parse(ParameterParser.GetFieldValue(parameters, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = Int32.Parse(ParameterParser.GetFieldValue(parameters, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = Int32.Parse(ParameterParser.GetFieldValue(parameters, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = Int32.Parse(ParameterParser.GetFieldValue(parameters, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0; 
            // bitrate is optional: if TryParse fails, it stays 0.
            Int32.TryParse(ParameterParser.GetFieldValue(parameters, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(payload), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        } else if (String.Compare(encodingName, EncodingFormats.G711U.ToString(), true) == 0) {
            byte[] decoded = g711Decoder.Decode(payload);
            // A null result from the decoder drops this payload without producing a frame.
            if (decoded == null) {
                return;
            }
            frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
        } else if (String.Compare(encodingName, EncodingFormats.G726.ToString(), true) == 0) {
            // For G726 the parameter text is a single number, multiplied by 1000 below: a text of
            // 32 gives 32000.
            string bitrateText = Encoding.ASCII.GetString(rtspClient.Session.AudioDecoderConfig, 4 + nameLength, rtspClient.Session.AudioDecoderConfig.Length - 4 - nameLength);
            frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(payload), Int32.Parse(bitrateText) * 1000, GBitOrder.LittleEndian);
        } else if (String.Compare(encodingName, EncodingFormats.AMR.ToString(), true) == 0) {
            frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(payload));
        }

        // An encoding name that matches none of the four branches leaves frame null, so the
        // payload is dropped.
        if (frame == null) return;
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushSoundFrame(frame);
    }

    /// <summary>
    /// Both remaining handlers ignore empty payloads and otherwise do nothing in this class;
    /// subclasses can override them.
    /// </summary>
    protected virtual void HandleMetadataPayload(byte[] payload, bool isMarker) {
        if (payload == null || payload.Length == 0) {
            return;
        }
    }

    protected virtual void HandleEventPayload(byte[] payload) {
        if (payload == null || payload.Length == 0) {
            return;
        }
    }
}
