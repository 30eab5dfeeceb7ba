/*
 * Runs an RTSP session and turns its callbacks into frames. Prepare picks the stream type from the
 * sound and motion-detection settings and starts the client, RegisterHandlers hands the client its
 * callbacks, and Shutdown stops it. Video payloads go through the splitter, are cut at the H.264
 * frame start bytes and are fed to the inherited parser, whose callback publishes the frames.
 * Audio payloads are decoded by the encoding stored in the session's extra lines.
 */
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

public abstract class RtspStreamBase : MP4Connection {
    #region Fields

    /// <summary>
    /// These options are passed to the client unchanged in Prepare, so a subclass has to set them
    /// before Prepare runs.
    /// </summary>
    protected bool UseTcpTransport = false;
    protected RtspMetadataSource Client;
    protected bool UseAuthentication = true;
    protected bool EnableKeepAlive = true;

    protected bool EnableReconnect = true;
    protected bool EnableSequenceCheck = true;

    protected H264TransitionData_HelperClass Splitter = new H264TransitionData_HelperClass();
    protected G711Decoder Codec = new G711Decoder(RawG711UFrame.Granularity());
    #endregion

    public RtspStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
    }

    /// <summary>
    /// Sound selects video with audio, otherwise video only, and motion detection adds metadata to
    /// either. Sound together with motion detection gives VideoaAndAudioAndMetadata.
    /// </summary>
    protected override bool Prepare(CancellationToken token) {
        RtspStreamType streamType = RtspStreamType.None;

        if (conParams.IsSoundOn)
            streamType = RtspStreamType.VideoAndAudio;
        else
            streamType = RtspStreamType.VideoOnly;

        if (conParams.IsCamMDEnabled) {
            if (streamType == RtspStreamType.VideoAndAudio)
                streamType = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                streamType = RtspStreamType.VideoAndMetadata;
        }

        base.Prepare(token);

        Splitter.Reset();

        Client =
            new RtspMetadataSource(
                conParams.Login,
                conParams.Password,
                streamType,
                host,
                port,
                Path2,
                conParams.IsNarrow,
                EnableKeepAlive,
                UseTcpTransport,
                UseAuthentication,
                EnableReconnect,
                EnableSequenceCheck,
                conParams.IsIpv6Enabled
                );

        return Client.Start();
    }

    /// <summary>
    /// Client is cleared whether Stop succeeds or throws, so the next Prepare creates a new one; an
    /// exception is still rethrown.
    /// </summary>
    protected override void Shutdown() {
        try {
            if (Client != null) {
                Client.Stop();
                Client = null;
            }
        }
        catch (Exception) {
            Client = null;
            throw;
        }
    }

    /// <summary>
    /// A null or empty payload resets the splitter and stops there. When the splitter returns null
    /// nothing is pushed. Otherwise its result is cut at the start bytes, and each non-empty piece
    /// goes to the parser.
    /// </summary>
    protected virtual void OnVideoData(byte[] messageLine, bool isStartLine) {
        if (messageLine == null || messageLine.Length == 0) {
            Splitter.Reset();
            return;
        }

        byte[] rawdata = Splitter.ProcessRTPH264Data(messageLine, isStartLine);

        if (rawdata != null) {
            List<byte[]> bytes = H264TransitionData_HelperClass.DivideByBytes(rawdata, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

            foreach (byte[] b in bytes) {
                // FrameTimestamp is passed by reference, so the parser can change the stored
                // value; OpenStream sets it back to zero.
                if (b != null && b.Length > 0)
                    _MjpegConverter.PushData(b, 0, b.Length, StreamId, ref FrameTimestamp);
            }
        }
    }

    protected virtual void OnSoundData(byte[] messageLine, bool isStartLine) {
        if (messageLine == null || messageLine.Length == 0)
            return;

        // _ExtraLines starts with a four-byte length read in the machine's byte order, then the
        // encoding name in UTF-8, then ASCII parameters. For example, length 4, name G726 and a
        // tail of 32 give a G.726 frame at 32 * 1000 = 32000.
        int linelen = BitConverter.ToInt32(Client.Session._ExtraLines, 0);
        string encoding = System.Text.Encoding.UTF8.GetString(Client.Session._ExtraLines, 4, linelen).Trim();
        RawSoundFrame resultFrame = null;

        // The encoding is matched against the enum names without regard to case.
        if (string.Compare(encoding, EncodingFormats.MPEG4Generic.ToString(), true) == 0) {
            string data = System.Text.Encoding.ASCII.GetString(Client.Session._ExtraLines, 4 + linelen, Client.Session._ExtraLines.Length - 4 - linelen);
            // config is parsed as hexadecimal and the three length fields as decimal; bitrate is
            // optional and stays 0 when it cannot be parsed.
            int cold = Int32.Parse(NetStrings.GetFieldValue(data, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizelen = Int32.Parse(NetStrings.GetFieldValue(data, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexlen = Int32.Parse(NetStrings.GetFieldValue(data, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexdlen = Int32.Parse(NetStrings.GetFieldValue(data, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            Int32.TryParse(NetStrings.GetFieldValue(data, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            resultFrame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(messageLine), cold, indexdlen, indexlen, sizelen, bitrate);
        }
        else if (string.Compare(encoding, EncodingFormats.G711.ToString(), true) == 0) {
            // A null result from the converter drops the payload, and nothing is published.
            byte[] g711data = Codec.ConvertULawToG711(messageLine);

            if (g711data == null)
                return;

            resultFrame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(g711data));
        }
        else if (string.Compare(encoding, EncodingFormats.G726.ToString(), true) == 0) {
            string strrate = System.Text.Encoding.ASCII.GetString(Client.Session._ExtraLines, 4 + linelen, Client.Session._ExtraLines.Length - 4 - linelen);

            resultFrame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(messageLine), Convert.ToInt32(strrate) * 1000, Gardalor.Frames.Sound.GBitOrder.LeftToRight);
        }
        else if (string.Compare(encoding, EncodingFormats.GSM.ToString(), true) == 0) {
            // Данные уже приведены к нужному формату.
            resultFrame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(messageLine));
        }

        // A decoded frame is published raw first and then sent on as sound.
        PublishRawFrame(resultFrame);
        SendSoundFrame(resultFrame);
    }

    protected virtual void CheckVideoPayload(byte[] messageLine, bool isStartLine) {
        if (messageLine == null || messageLine.Length == 0)
            return;
    }

    protected virtual void CheckMetadataPayload(byte[] messageLine) {
        if (messageLine == null || messageLine.Length == 0)
            return;
    }

    /// <summary>
    /// Client is created in Prepare, so this has to run after it. The callbacks are passed in the
    /// order video, sound, video check, metadata check.
    /// </summary>
    protected override void RegisterHandlers(CancellationToken token) {
        Client.StartReceiving(
            OnVideoData,
            OnSoundData,
            CheckVideoPayload,
            CheckMetadataPayload,
            token
            );
    }
}
