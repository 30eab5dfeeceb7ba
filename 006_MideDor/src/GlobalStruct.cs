/*
 * Runs an RTSP camera connection as a frame provider and feeds the decoded results to the shared
 * frame pipeline. RtspFrameProviderBase2 builds the RTSP session in Connect after the H.264 base
 * has reset its state. StartReceiving then hands three callbacks to the connection: video bytes
 * are split on H.264 start codes and fed to the depacketizer, which reports each finished frame
 * through OnH264Frame; audio bytes are wrapped as a sound frame picked by the session's audio
 * configuration. RtpHeaderBase separately unpacks the first four bytes of an RTP header.
 */
using System;
using System.Text;

using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using MideDor.MimeNo.J2000.Basic.RTP.Core;

public abstract class RtspFrameProviderBase2 : H264FrameProviderBase4
{
    protected bool UseInterleaved;
    protected RtspClientBase4 connection;
    protected bool SendRtcpReports = true;
    protected bool UseKeepAlive = true;
    protected bool UseAuthentication = true;

    /// <summary>
    /// One decoder instance per provider, reused by every G.711 µ-law packet passed to OnAudioData.
    /// </summary>
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspFrameProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {

    }

    protected override bool Connect(System.Threading.CancellationToken cancelationToken)
    {
        // None is only a starting value: one of the two branches below always replaces it.
        RtspStreamType rtspStreamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            rtspStreamType = RtspStreamType.VideoAndAudio;
        else
            rtspStreamType = RtspStreamType.VideoOnly;

        // Must run before the connection exists, because it clears the depacketizer and issues
        // fresh stream ids and zero timestamps before any callback can deliver data; its return
        // value is not used.
        base.Connect(cancelationToken);

        try
        {
            connection = new RtspStreamSource5(conParams.Login, conParams.Password, rtspStreamType, host, _port, Path2, conParams.IsNarrow, UseKeepAlive, UseInterleaved, SendRtcpReports, UseAuthentication, conParams.IsIpv6Enabled);
            // A false result from StartRtspConnection is passed through as is, while any exception
            // from building or starting the session is logged and also turned into false.
            return connection.StartRtspConnection();
        }
        catch (Exception ex)
        {
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }
    /// <summary>
    /// Calling this twice is harmless, because the connection is nulled after stopping; exceptions
    /// from StopRtspConnection propagate to the caller unchanged.
    /// </summary>
    protected override void Disconnect()
    {
        try
        {
            if (connection != null)
            {
                connection.StopRtspConnection();
                connection = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
    protected override void StartReceiving(System.Threading.CancellationToken cancelationToken)
    {
        // Needs a connection from a successful Connect; if Connect failed, connection is null and
        // this call throws.
        connection.StartReceiving(new Action<byte[], bool>(OnVideoData), new Action<byte[], bool>(OnAudioData), new Action<byte[]>(OnMetadata), cancelationToken);
    }

    protected virtual void OnVideoData(byte[] data, bool isLast)
    {
        if (data == null || data.Length == 0)
            return;

        // Each fragment is sent with isLast false except the final one, which carries the caller's
        // flag; for example three NAL units give fragments 0 and 1 false and fragment 2 isLast.
        // FrameTimestamp goes by reference so the depacketizer can advance it.
        var tmpDataArr = Utility.SplitOnSequence(data, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.RawH264));
        if (tmpDataArr.Count > 0)
        {
            for (int i = 0; i < tmpDataArr.Count - 1; i++)
            {
                depacketizer.WriteIFrameByteArray(tmpDataArr[i], 0, tmpDataArr[i].Length, false, StreamId, ref FrameTimestamp);
            }
            depacketizer.WriteIFrameByteArray(tmpDataArr[tmpDataArr.Count - 1], 0, tmpDataArr[tmpDataArr.Count - 1].Length, isLast, StreamId, ref FrameTimestamp);
        }

    }
    protected virtual void OnAudioData(byte[] data, bool isLast)
    {
        if (data == null || data.Length == 0)
            return;
        // AudioSpecificConfig starts with a 4-byte length N (BitConverter byte order), then N
        // bytes of format name, then parameter text to the end; with N = 6 the name is bytes 4–9
        // and the parameters start at byte 10.
        int formatLength = BitConverter.ToInt32(connection.CurrentSession.AudioSpecificConfig, 0);
        string soundFormatString = Encoding.UTF8.GetString(connection.CurrentSession.AudioSpecificConfig, 4, formatLength).Trim();
        RawSoundFrame soundFrameObj = null;
        if (string.Compare(soundFormatString, Basic.Deprecated.EncodingFormats.RtpAac.ToString(), true) == 0)
        {
            // массив байт в формате ASCII
            //  config=1410;sizeLength=13;IndexLength=3;IndexDeltaLength=3;Profile=1;bitrate=6000;
            string strConfig = Encoding.ASCII.GetString(connection.CurrentSession.AudioSpecificConfig, 4 + formatLength,
                connection.CurrentSession.AudioSpecificConfig.Length - 4 - formatLength);
            // config - длинна конфига в бинарном формате
            // при парсинге сравнивается строка в массиве, который содержит лишние пробелы (' ') в конце, используя Trim() получаем нужную строку
            int config = Int32.Parse(StringParameterParser.GetFieldValue(strConfig, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            // The config field is read as hexadecimal, while these lengths are decimal.
            int sizeLength = Int32.Parse(StringParameterParser.GetFieldValue(strConfig, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = Int32.Parse(StringParameterParser.GetFieldValue(strConfig, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = Int32.Parse(StringParameterParser.GetFieldValue(strConfig, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            // Bitrate is optional: if its text does not parse, bitrate stays 0.
            int.TryParse(StringParameterParser.GetFieldValue(strConfig, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            soundFrameObj = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (string.Compare(soundFormatString, Basic.Deprecated.EncodingFormats.RtpG711U.ToString(), true) == 0) //PCMU
        {
            byte[] decodedForRawG711U = g711Decoder.RawG711UDecoded(data);
            // A null decode result drops the packet, so nothing is published for it.
            if (decodedForRawG711U == null)
            {
                return;
            }
            soundFrameObj = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedForRawG711U));
        }
        //G726
        else if (string.Compare(soundFormatString, Basic.Deprecated.EncodingFormats.RtpG726.ToString(), true) == 0)
        {
            string strConfig = Encoding.ASCII.GetString(connection.CurrentSession.AudioSpecificConfig, 4 + formatLength,
                connection.CurrentSession.AudioSpecificConfig.Length - 4 - formatLength);
            // The parameter text is a bare number multiplied by 1000, so "32" yields 32000.
            int bitrateJSON = int.Parse(strConfig);
            soundFrameObj = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), bitrateJSON * 1000, Gardalor.Frames.Sound.GBitOrder.MSB);
        }
        else if (string.Compare(soundFormatString, Basic.Deprecated.EncodingFormats.RtpAmr.ToString(), true) == 0)
        {
            soundFrameObj = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // When no format name matches, soundFrameObj is still null when it is passed to both
        // calls.
        FrameProviderBase3.PublishRawFrame(soundFrameObj);
        base.PushNewSoundFrameToAll(soundFrameObj);
    }
    protected virtual void OnMetadata(byte[] data)
    {
    }
}

public abstract class H264FrameProviderBase4 : FrameProviderBase3
{
    /// <summary>
    /// Constructed once per provider; the constructor wires its FrameReady to OnH264Frame, so every
    /// completed frame is published.
    /// </summary>
    protected H264FrameAssembler11 depacketizer = new H264FrameAssembler11();

    public H264FrameProviderBase4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        depacketizer.FrameReady = new H264FrameAssembler11.FrameReadyHandler(OnH264Frame);
    }

    protected override bool Connect(System.Threading.CancellationToken cancelationToken)
    {
        depacketizer.Clear();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    /// <summary>
    /// Each frame is first published through the static pipeline and then pushed to this provider's
    /// subscribers.
    /// </summary>
    protected void OnH264Frame(Gardalor.Frames.Video.RawH264Frame frmObj)
    {
        FrameProviderBase3.PublishRawFrame(frmObj);
        base.PushNewVideoFrameToAll(frmObj);
    }
}


public abstract class RtpHeaderBase
{
    public byte Version;
    public byte Padding;
    public byte HasExtension;
    public byte PayloadType;
    public int SequenceNumber;


    /// <summary>
    /// The bit layout is: top two bits version, bit 5 padding, bit 4 extension, low seven bits of
    /// byte 1 as payload type (marker bit dropped), bytes 2–3 big-endian sequence; for 0x80 0x60
    /// 0x00 0x05 that gives version 2, payload type 96 and sequence 5.
    /// </summary>
    public RtpHeaderBase(byte[] data, int start, int iter)
    {
        Version = (byte)(data[start] >> 6);
        Padding = (byte)((data[start] & 32) >> 5);
        HasExtension = (byte)((data[start] & 16) >> 4);
        PayloadType = (byte)(data[start + 1] & 127);
        SequenceNumber = (data[start + 2] << 8) | data[start + 3];
    }
    /// <summary>
    /// Equals the byte count the constructor reads, so data must hold at least start + 4 bytes.
    /// </summary>
    public static int HeaderSize = 4;

}
