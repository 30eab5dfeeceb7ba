/*
 * Connects to a camera over RTSP and turns the session's callbacks into published frames.
 * TryConnect picks a stream type from conParams.IsSoundOn and conParams.IsCamMDEnabled. It then
 * resets the base parser state and the fragment accumulator, and creates and starts a new Session.
 * StartReceiving must run after that, since it hands four callbacks to that Session. Video pieces
 * are collected until complete, split at H.264 start codes and fed to the shared FrameParser with
 * the current StreamId and FrameTimestamp. Sound buffers are wrapped in a frame type chosen from
 * the session's last sound header, then published and passed to the base handler.
 */
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using System;
using System.Collections.Generic;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using System.Text;
using System.Globalization;
using System.Threading;
using System.ServiceModel;

public abstract class CameraStreamBase6 : VideoStreamBase3
{
    protected bool EnableRetry;
    protected RtspSourceWithMetadata Session;
    protected bool AutoReconnect = true;
    protected bool EnableDecoding = true;
    protected bool ResyncOnKeyFrame = true;
    protected bool ValidateSequence = true;
    /// <summary>
    /// Collects video fragments across calls to HandleVideoData. It is reset on each connect and on
    /// any empty buffer, so pieces left from an earlier connection or an interrupted frame are not
    /// joined to new data.
    /// </summary>
    protected FrameAccumulator FrameSplitterInstance = new FrameAccumulator();
    /// <summary>
    /// One decoder instance, sized by RawG711UFrame.Granularity(), serves every G.711U sound buffer
    /// of this stream.
    /// </summary>
    protected G711Decoder G711DecoderInstance = new G711Decoder(RawG711UFrame.Granularity());

    public CameraStreamBase6(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    protected override bool TryConnect(CancellationToken c)
    {
        // Example: sound on with IsCamMDEnabled true gives VideoaAndAudioAndMetadata, and both off
        // gives VideoOnly. None is only the starting value; one of the branches below always
        // replaces it.
        RtspStreamType streamType = RtspStreamType.None;

        if (conParams.IsSoundOn)
            streamType = RtspStreamType.VideoAndAudio;
        else
            streamType = RtspStreamType.VideoOnly;

        if (conParams.IsCamMDEnabled)
        {
            if (streamType == RtspStreamType.VideoAndAudio)
                streamType = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                streamType = RtspStreamType.VideoAndMetadata;
        }

        // Resets FrameParser and issues fresh StreamId and MetadataStreamId with zeroed
        // timestamps; its return value is ignored here.
        base.TryConnect(c);

        // Drops any partial frame left from the previous connection before the new Session starts
        // delivering data.
        FrameSplitterInstance.Reset();

        // host, port and Path2 come from the base classes. The protected flags are read at this
        // point, so a subclass must set them before connecting.
        Session = new RtspSourceWithMetadata(conParams.Login,
                                            conParams.Password,
                                            streamType,
                                            host,
                                            port,
                                            Path2,
                                            conParams.IsNarrow,
                                            EnableDecoding,
                                            EnableRetry,
                                            AutoReconnect,
                                            ResyncOnKeyFrame,
                                            ValidateSequence,
                                            conParams.IsIpv6Enabled);
        // The result of StartAsync becomes the result of the whole connect attempt.
        return Session.StartAsync();
    }

    protected override void Disconnect()
    {
        try
        {
            // A second call finds Session null and does nothing.
            if (Session != null)
            {
                Session.CloseConnections();
                Session = null;
            }
        }
        catch (Exception)
        {
            // Session is cleared even when CloseConnections throws, so a later connect starts from
            // a null Session, and the exception still reaches the caller.
            Session = null;
            throw;
        }
    }

    protected virtual void HandleVideoData(byte[] buff, bool isKeyFrame)
    {
        // A null or empty buffer is treated as a break in the stream: the partial frame is
        // discarded and nothing is parsed.
        if (buff == null || buff.Length == 0)
        {
            FrameSplitterInstance.Reset();
            return;
        }

        //get packet fully
        byte[] validBuff = FrameSplitterInstance.Append(buff, isKeyFrame);

        // Append returns null while the frame is still incomplete, so such calls end here without
        // parsing.
        if (validBuff != null)
        {
            // A completed buffer may hold several units. It is cut at each H.264 start code, and
            // each non-empty piece is parsed in order. FrameTimestamp is passed by ref, so the
            // parser can advance it across pieces and calls.
            List<byte[]> validBuffs = FrameAccumulator.SplitAtMarkerBoundary(validBuff,
                FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));

            foreach (byte[] oneBuff in validBuffs)
                if (oneBuff != null && oneBuff.Length != 0)
                    FrameParser.ParseBuffer(oneBuff, 0, oneBuff.Length, StreamId, ref FrameTimestamp);
        }
    }

    /// <summary>
    /// The payload is interpreted using the session's last received sound header. That header holds
    /// a 4-byte length read with BitConverter in machine byte order, then that many UTF-8 bytes
    /// naming the encoding, then a configuration string in the remaining bytes.
    /// </summary>
    protected virtual void HandleSoundData(byte[] buf, bool isKeyFrame)
    {
        if (buf == null || buf.Length == 0)
            return;

        byte[] soundHeader = Session.Session.LastReceivedSoundFrameHeader;
        // A header shorter than the 4-byte length prefix causes the buffer to be dropped.
        if (soundHeader == null || soundHeader.Length < 4)
            return;

        int lenEncodingType = BitConverter.ToInt32(soundHeader, 0);
        // The name must fit after the prefix. For example, a 12-byte header allows at most 8, so a
        // length of 9 or a negative one drops the buffer.
        if (lenEncodingType < 0 || lenEncodingType > soundHeader.Length - 4)
            return;

        string audioType = Encoding.UTF8.GetString(Session.Session.LastReceivedSoundFrameHeader, 4, lenEncodingType).Trim();

        RawSoundFrame frame = null;

        // Encoding names are compared case-insensitively against the format names.
        if (string.Compare(audioType, EncodingFormats.RTPAAC.ToString(), true) == 0)
        {
            // The text after the name holds key=value pairs separated by ';'.
            string configStr = Encoding.ASCII.GetString(Session.Session.LastReceivedSoundFrameHeader, 4 + lenEncodingType, Session.Session.LastReceivedSoundFrameHeader.Length - 4 - lenEncodingType);

            // config is read as hex. int.Parse throws on a missing or non-numeric value, which
            // ends this call, whereas bitrate uses TryParse and stays 0 when absent or invalid.
            int confParam = int.Parse(ConfigParser.GetFieldValue(configStr, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.GetFieldValue(configStr, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.GetFieldValue(configStr, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.GetFieldValue(configStr, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitRate = 0;
            int.TryParse(ConfigParser.GetFieldValue(configStr, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitRate);

            frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buf), confParam, indexDeltaLength, indexLength, sizeLength, bitRate);
        }
        else if (string.Compare(audioType, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null PCM result means no output for this buffer, and nothing is published.
            byte[] bufPCM = G711DecoderInstance.GetPCM(buf);

            if (bufPCM == null)
                return;

            frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bufPCM));
        }
        else if (string.Compare(audioType, EncodingFormats.G726.ToString(), true) == 0)
        {
            string configStr = Encoding.ASCII.GetString(Session.Session.LastReceivedSoundFrameHeader, 4 + lenEncodingType, Session.Session.LastReceivedSoundFrameHeader.Length - 4 - lenEncodingType);

            // The config text is parsed as an integer and scaled by 1000, so "32" gives 32000.
            frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(buf),
                int.Parse(configStr) * 1000, GBitOrder.LeftToRigth);
        }
        else if (string.Compare(audioType, EncodingFormats.AMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buf));
        }

        // The frame goes to the static publisher first and then to the base handler, the same
        // order OnVideoFrame uses for video.
        FrameProviderBase3.PublishRawFrame(frame);
        base.HandleRawSoundFrame(frame);
    }

    /// <summary>
    /// Empty hooks: subclasses override them to act on audio payloads or metadata, which this class
    /// otherwise ignores.
    /// </summary>
    protected virtual void OnAudioPayloadReceived(byte[] buff, bool isKeyFrame)
    {
    }

    protected virtual void OnMetadataReceived(byte[] buff)
    {
    }

    protected override void StartReceiving(CancellationToken c)
    {
        // Must run after TryConnect, which creates Session. The cancellation token is passed
        // through unchanged.
        Session.StartStreamAsync(HandleVideoData, HandleSoundData, OnAudioPayloadReceived, OnMetadataReceived, c);
    }
}
