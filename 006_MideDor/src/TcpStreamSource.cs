/*
 * Connects to a camera over a single RtpOverTcpSession and turns incoming payloads into raw video
 * bytes and audio frames. Connect derives the stream type from the sound and motion-detection
 * settings and returns the session's connect result with no retry. StartStreaming needs that
 * session to attach four callbacks. Video is written straight to RawDataSink, audio is built into
 * a sound frame from the encoding name and parameters in the audio track config, and metadata and
 * service data are ignored by default.
 */
using System;
using System.Text;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Deprecated;

/// <summary>
/// Класс определяет алгоритм работы с камерой, работающей по протоколу RTP over TCP
/// </summary>
public abstract class TcpStreamSource : StreamProviderBase7
{
    /// <summary>
    /// Passed to the session right after MainOption and starts false, while the flags below start
    /// true.
    /// </summary>
    protected bool ExtraOption;

    protected RtpSession3 session;

    /// <summary>
    /// A derived class can change these before Connect; they go to the session constructor by
    /// position.
    /// </summary>
    protected bool OptionA = true;
    protected bool MainOption = true;
    protected bool HasConfig = true;
    protected bool OptionB = true;

    /// <summary>
    /// Used only for ULAW packets; a single decoder serves every packet from this source.
    /// </summary>
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    /// <summary>
    /// Создает и возвращает экземпляр обмена данными с видео серверами.
    /// </summary>
    public TcpStreamSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Инициализирует экземпляр исходной библиотеки для работы с видеокамерой.
    /// </summary>
    protected override bool Connect()
    {
        // Sound off with motion detection on gives VideoAndMetadata; sound on with detection on
        // gives VideoaAndAudioAndMetadata; None never survives.
        NetworkStreamType nstType = NetworkStreamType.None;
        if (conParams.IsSoundOn)
            nstType = NetworkStreamType.VideoAndAudio;
        else
            nstType = NetworkStreamType.VideoOnly;
        if (conParams.IsCamMDEnabled)
        {
            if (nstType == NetworkStreamType.VideoAndAudio)
                nstType = NetworkStreamType.VideoaAndAudioAndMetadata;
            else
                nstType = NetworkStreamType.VideoAndMetadata;
        }
        base.Connect();
        session = new RtpOverTcpSession(conParams.Login, conParams.Password, nstType, Host, Port, Path,
            conParams.IsNarrow, MainOption, ExtraOption, OptionA, OptionB, HasConfig, conParams.IsIpv6Enabled);
        // Returns the session's own connect result; the new session is stored first, so the field
        // is set even when connecting fails.
        return session.Connect();
    }

    protected override void Disconnect()
    {
        try
        {
            if (session != null)
            {
                session.StopStreaming();
                session = null;
            }
        }
        catch (Exception)
        {
            // The field is cleared before the exception propagates, so a failed stop leaves no
            // session behind for later calls.
            session = null;
            throw;
        }
    }

    protected override void StartStreaming()
    {
        // Valid only after Connect has stored a session.
        session.StartReceiving(
            new Action<byte[], bool>(OnVideoData),
            new Action<byte[], bool>(OnAudioData),
            new Action<byte[], bool>(OnMetadata), 
            new Action<byte[]>(OnServiceData));
    }

    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null
            || b.Length == 0)
            return;

        // The payload is forwarded whole, and the boolean flag is ignored.
        RawDataSink.Write(b, 0, b.Length);
    }

    protected virtual void OnAudioData(byte[] b, bool c)
    {
        if (b == null
            || b.Length == 0)
            return;

        int offset = 0;

        // A missing config or one shorter than the 4-byte length prefix drops the packet.
        byte[] configBytes = session.AudioTrack.ConfigBytes;
        if (configBytes == null
            || configBytes.Length < 4)
            return;

        int congif_element_size = BitConverter.ToInt32(configBytes, offset);
        offset += 4;
        // The length must fit in the bytes after the prefix: with 12 bytes in total, at most 8.
        if (congif_element_size < 0
            || congif_element_size > configBytes.Length - offset)
            return;

        string encoding = Encoding.UTF8.GetString(session.AudioTrack.ConfigBytes, offset, congif_element_size).Trim();
        RawSoundFrame rawSoundFrame = null;
        // Case-insensitive match against the four known formats; anything else leaves the frame
        // null.
        if (string.Compare(encoding, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string config = Encoding.ASCII.GetString(session.AudioTrack.ConfigBytes, offset + congif_element_size, session.AudioTrack.ConfigBytes.Length - 4 - congif_element_size);
            // The hex config value and the decimal SizeLength, IndexLength and IndexDeltaLength
            // all come from the ASCII text after the encoding name, as key=value pairs split by
            // semicolons.
            int configValue = int.Parse(ConfigParser.ExtractValue(config, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sl = int.Parse(ConfigParser.ExtractValue(config, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int il = int.Parse(ConfigParser.ExtractValue(config, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int idl = int.Parse(ConfigParser.ExtractValue(config, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            // A missing or unparsable bitrate leaves 0 rather than failing.
            int.TryParse(ConfigParser.ExtractValue(config, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            rawSoundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), configValue, idl, il, sl, bitrate);
        }
        else if (string.Compare(encoding, EncodingFormats.ULAW.ToString(), true) == 0)
        {
            // When the decoder returns null, nothing is published for this packet.
            byte[] extractedULaw = g711Decoder.Extract(b);
            if (extractedULaw == null)
                return;

            rawSoundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(extractedULaw));
        }
        else if (string.Compare(encoding, EncodingFormats.G726.ToString(), true) == 0)
        {
            string config = Encoding.ASCII.GetString(session.AudioTrack.ConfigBytes, offset + congif_element_size, session.AudioTrack.ConfigBytes.Length - 4 - congif_element_size);
            // The parameter text is a decimal integer multiplied by 1000, for example 16 giving
            // 16000.
            rawSoundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(config) * 1000, GBitOrder.BigEndian);
        }
        else if (string.Compare(encoding, EncodingFormats.GSM.ToString(), true) == 0)
        {
            rawSoundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // Reached with null for unknown encodings; nothing is registered or published.
        if (rawSoundFrame == null)
        {
            return;
        }

        FrameProviderBase2.RegisterFrame(rawSoundFrame);
        PublishFrame(rawSoundFrame);
    }

    /// <summary>
    /// Overridable hooks that ignore metadata and service packets by default.
    /// </summary>
    protected virtual void OnMetadata(byte[] b, bool c)
    {
    }

    protected virtual void OnServiceData(byte[] b)
    {
    }
}
