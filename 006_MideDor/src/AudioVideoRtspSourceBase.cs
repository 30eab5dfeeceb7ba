/*
 * Reads an RTSP session carrying MPEG-4 video and, when sound is on, audio, and turns its
 * callbacks into frames. OpenStream resets the inherited parser and ids, empties Splitter and
 * starts a session; PlaybackLoop then registers the video, audio and keep-alive callbacks with it.
 * Video payloads collect in Splitter until it returns a buffer, which is cut at MPEG-4 start codes
 * and fed chunk by chunk to the inherited FrameParser. Audio is wrapped per codec named in the
 * session's audio config. ClearSources stops and drops Connection, the state all these methods
 * share.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using MideDor.DevCon.Huviron.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Basic.Deprecated;
using Gardalor.Frames.Sound;
using RtspParamSetSource = RtspSessionAlternate;
using ParameterParser = TextParser;

public abstract class AudioVideoRtspSourceBase : Mpeg4RtspSourceBase
{
    protected bool UseTcpTransport;
    protected RtspParamSetSource Connection;
    protected bool EnableKeepAlive = true;
    protected bool EnableAutoReconnect = true;
    protected bool EnableJitterBuffer = true;

    /// <summary>
    /// Keeps video bytes across callbacks, so it is emptied at each new session and whenever an
    /// empty payload arrives.
    /// </summary>
    protected FrameAccumulator2 Splitter = new FrameAccumulator2();

    protected G711Decoder AudioTranscoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

    public AudioVideoRtspSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        RtspStreamType streamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            streamType = RtspStreamType.VideoAndAudio;
        else
            streamType = RtspStreamType.VideoOnly;

        base.OpenStream(token);

        // Emptied after the base reset and before the session starts, so bytes left from an
        // earlier session never join the first frame of this one.
        Splitter.Reset();
        Connection = new RtspParamSetSource(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, EnableAutoReconnect, UseTcpTransport, EnableKeepAlive, EnableJitterBuffer, conParams.IsIpv6Enabled);
        return Connection.StartSession();
    }

    protected override void ClearSources()
    {
        try
        {
            if (Connection != null)
            {
                Connection.StopSession();
                Connection = null;
            }
        }
        catch (Exception)
        {
            // Cleared even if StopSession throws, so a later call does not stop the same session
            // again; the exception is rethrown.
            Connection = null;
            throw;
        }
    }

    protected virtual void OnVideoData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            // A null or empty payload throws away any partly collected frame instead of letting
            // later packets extend it.
            Splitter.Reset();
            return;
        }

        // A null return means no buffer is ready yet, so nothing is parsed for this packet.
        byte[] frameData = Splitter.Append(data, marker);
        if (frameData != null)
        {
            // MPEG-4's start codes are asked under MPEG4, the one MPEG-4 member GetFrameStartBytes answers (MPEG4_ISO gave
            // none, so no frame came out).
            List<byte[]> collection = FrameAccumulator2.SplitAtMarkerByte(frameData, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));
            foreach (byte[] frameChunk in collection)
            {
                if (frameChunk != null && frameChunk.Length != 0)
                {
                    // startTicks is passed by reference, so ParseChunk may change the value that
                    // the next chunk and later packets see.
                    FrameParser.ParseChunk(frameChunk, 0, frameChunk.Length, StreamId, ref startTicks);
                }
            }
        }
    }

    protected virtual void OnAudioData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
            return;

        // The config starts with a 4-byte length in BitConverter's native order, then that many
        // UTF-8 bytes of codec name, compared case-insensitively below, then parameter text.
        int formatNameLength = BitConverter.ToInt32(Connection.Connection.AudioConfigBytes, 0);
        string formatName = System.Text.Encoding.UTF8.GetString(Connection.Connection.AudioConfigBytes, 4, formatNameLength).Trim();

        RawSoundFrame rawSoundFrame = null;
        if (string.Compare(formatName, EncodingFormats.MPEG4_AAC.ToString(), true) == 0)
        {
            // The parameter text is decoded as ASCII, so any byte above 127 turns into '?' before
            // fields are looked up.
            string aacParameters = System.Text.Encoding.ASCII.GetString(Connection.Connection.AudioConfigBytes, 4 + formatNameLength, Connection.Connection.AudioConfigBytes.Length - 4 - formatNameLength);

            // With '=' and ';' as separators, e.g. "config=1210;SizeLength=13" yields
            // configMapIndex 4624 from hex and sizeLength 13; these four fields throw on
            // non-numeric text.
            int configMapIndex = int.Parse(ParameterParser.GetFieldValue(aacParameters, "config", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }), System.Globalization.NumberStyles.AllowHexSpecifier);

            int sizeLength = int.Parse(ParameterParser.GetFieldValue(aacParameters, "SizeLength", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }));

            int indexLength = int.Parse(ParameterParser.GetFieldValue(aacParameters, "IndexLength", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }));

            int indexDeltaLength = int.Parse(ParameterParser.GetFieldValue(aacParameters, "IndexDeltaLength", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }));

            // Unlike the fields above, a missing or bad bitrate only leaves it at 0.
            int bitrate = 0;
            int.TryParse(ParameterParser.GetFieldValue(aacParameters, "bitrate", new char[]
            {
                '='
            }, new char[]
            {
                ';'
            }), out bitrate);
            rawSoundFrame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), configMapIndex, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (string.Compare(formatName, EncodingFormats.G711U.ToString(), true) == 0)
        {
            byte[] decodedSamples = AudioTranscoder.Decode(data);
            if (decodedSamples == null)
                return;
            rawSoundFrame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedSamples));
        }
        else if (string.Compare(formatName, EncodingFormats.G726.ToString(), true) == 0)
        {
            string g726Kbps = System.Text.Encoding.ASCII.GetString(Connection.Connection.AudioConfigBytes, 4 + formatNameLength, Connection.Connection.AudioConfigBytes.Length - 4 - formatNameLength);
            // The rest of the config is the rate in kbit/s, e.g. "24" gives 24000 bit/s.
            rawSoundFrame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(g726Kbps) * 1000, default(GBitOrder));
        }
        else if (string.Compare(formatName, EncodingFormats.AMR.ToString(), true) == 0)
        {
            rawSoundFrame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // Unmatched codecs and null G711 decodes end here with nothing published or pushed.
        if (rawSoundFrame == null) return;
        FrameProviderBase3.PublishRawFrame(rawSoundFrame);
        base.PushSoundFrame(rawSoundFrame);
    }

    protected virtual void OnKeepAlive(byte[] data)
    {
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        Connection.StartStreaming(new Action<byte[], bool>(OnVideoData), new Action<byte[], bool>(OnAudioData), new Action<byte[]>(OnKeepAlive), token);
    }
}
