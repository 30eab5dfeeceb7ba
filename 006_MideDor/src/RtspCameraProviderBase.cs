/*
 * Base driver for RTSP cameras: OpenConnection builds the RTSP client for the requested mix of
 * video, audio and metadata, and StartStreaming hands that client four callbacks that then receive
 * the stream data. Video bytes are cut at H.264 start codes and fed into the inherited
 * FrameAssembler, which raises its frame-ready handler when a frame is complete. Audio packets are
 * turned into frames of the codec named in the session's audio configuration and queued. The
 * metadata handlers do nothing here and are virtual for subclasses. StartStreaming needs the
 * Client that a successful OpenConnection creates, and CloseConnection stops and clears it.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspCameraProviderBase : H264RtspProviderBase
{
    /// <summary>
    /// Like the three transport and report flags below, this value is only read when the client is
    /// constructed in OpenConnection, so changing it later has no effect on a running connection.
    /// </summary>
    protected bool IsSyncEnabled = false;
    /// <summary>
    /// Объект соединения с камерой согласно протоколу RTSP
    /// </summary>       
    protected RtspClientBase3 Client;
    protected bool SendRtcpReports = true;
    protected bool IsKeepAliveEnabled = true;
    protected bool AllowsUdpTransport = true;
    protected bool AllowsTcpTransport = true;
    /// <summary>
    /// Объект для декодирования G.711 - звука с камеры.
    /// </summary>
    protected G711Decoder AudioBuffer = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());
    /// <summary>
    /// Конструктор для идущего в наследство типа драйвера.
    /// </summary>
    /// <param name="conParams">Параметры соединения с нашей камерой - настройки драйвера</param>
    /// <param name="subParams">Параметры о подпотоке данных запрашиваемых при соединении.</param>
    public RtspCameraProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {           
    }
    /// <summary>
    /// Выполняет соединение с камерой, а так же переконфигурирует внутренние параметры соединения.
    /// </summary>
    /// <param name="b">Token отмены соединения.</param>
    /// <returns>false - соединение не установлено, или установление отменно.</returns>
    protected override bool OpenConnection(CancellationToken b)
    {
        // Stream type is derived from two settings: sound on gives VideoAndAudio, otherwise
        // VideoOnly, and motion detection adds metadata, so sound on with motion detection gives
        // VideoaAndAudioAndMetadata.
        RtspStreamType c = RtspStreamType.None;

        if (conParams.IsSoundOn)
        {
            c = RtspStreamType.VideoAndAudio;
        }
        else
        {
            c = RtspStreamType.VideoOnly;
        }
        if (conParams.IsCamMDEnabled)
        {
            if (c == RtspStreamType.VideoAndAudio) c = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                c = RtspStreamType.VideoAndMetadata;
        }


        // The inherited connection step runs before the client is built; the result of this method
        // comes from Client.Start below.
        base.OpenConnection(b);

        try
        {

            // A new client replaces any earlier one; host, port and Path2 come from the base
            // class.
            this.Client = new RtspFrameStartSource(conParams.Login, conParams.Password, c, this.host, this.port, this.Path2, conParams.IsNarrow, IsKeepAliveEnabled, IsSyncEnabled, SendRtcpReports, AllowsTcpTransport, AllowsUdpTransport, conParams.IsIpv6Enabled);

            return this.Client.Start();

        }
        catch (Exception ex)
        {
            // Any exception from building or starting the client is logged and turned into a false
            // result instead of propagating.
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));

            return false;
        }
    }
    /// <summary>
    /// Завершает соединение.
    /// </summary>
    protected override void CloseConnection()
    {
        try
        {
            // Client is set to null after stopping, so a second call does nothing.
            if (Client != null)
            {

                Client.Stop();
                Client = null;
            }

        }
        catch (Exception)
        {
            // Rethrows with the original stack trace, so the caller sees any failure of Stop.
            throw;
        }
    }
    /// <summary>
    /// Запуск цикла приема-отдачи потоков потоков видео, аудио, метаданных.
    /// </summary>
    /// <param name="b">Marker for receive loop cancelation.</param>
    protected override void StartStreaming(CancellationToken b)
    {

        // Requires the Client set by OpenConnection; the cancellation token is passed on so the
        // client can end its receive loop.
        Client.StartReceiving(
           new Action<byte[], bool>(this.OnVideoDataReceived),
           new Action<byte[], bool>(this.OnSoundDataReceived),
           new Action<byte[], bool>(this.OnMetadataDataReceived),
           new Action<byte[]>(this.OnMetadataBytesReceived),
           b);

    }
    /// <summary>
    /// Обработчик приема видео-потока.
    /// </summary>
    /// <param name="b">Прочитанный поток.</param>
    /// <param name="c">Маркер FrameStop.</param>
    protected virtual void OnVideoDataReceived(byte[] b, bool c)
    {
        // Empty or null packets are ignored, so the assembler never sees a zero-length call.
        if ((b == null) || (b.Length == 0))
            return;



        // Splits the received bytes at the H.264 start-code patterns into separate fragments.
        var derivedFrames = b.SplitBytesByTokens(FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));



        if (derivedFrames.Count > 0)
        {

            // Every fragment except the last is passed with the end flag false, so a frame can
            // only be closed by the last fragment and only when the transport's frame-stop marker
            // c is set.
            for (int i = 0; i < derivedFrames.Count - 1; i++)
            {
                this.FrameAssembler.AddFragment(derivedFrames[i], 0, derivedFrames[i].Length, false, this.StreamId, ref this.FrameTimestamp);
                

            }
            // FrameTimestamp is passed by reference, so the assembler can update the value kept in
            // this object.
            this.FrameAssembler.AddFragment(derivedFrames[derivedFrames.Count - 1], 0, derivedFrames[derivedFrames.Count - 1].Length, c, this.StreamId, ref this.FrameTimestamp);
            

        }

    }
    /// <summary>
    /// Обработчик приема аудио-потока.
    /// </summary>
    /// <param name="b">Прочитанный поток.</param>
    /// <param name="c">Маркер FrameStop.</param>
    protected virtual void OnSoundDataReceived(byte[] b, bool c)
    {
        if ((b == null) || (b.Length == 0))
            return;



        // AudioCodecConfig is read as a 4-byte length, the UTF-8 codec name of that length, then
        // ASCII parameters; with length 3 and name "AAC" the parameters start at index 7.
        int encodingNameLen = BitConverter.ToInt32(Client.Session.AudioCodecConfig, 0);
        string encodingName = Encoding.UTF8.GetString(Client.Session.AudioCodecConfig, 4, encodingNameLen).Trim();
        RawSoundFrame frame = null;


        // The third argument makes every codec-name comparison case-insensitive.
        if (string.Compare(encodingName, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string additionalData = Encoding.ASCII.GetString(Client.Session.AudioCodecConfig, 4 + encodingNameLen, Client.Session.AudioCodecConfig.Length - 4 - encodingNameLen);

            // The config value is read as hexadecimal; this and the three length fields use
            // int.Parse and throw on a non-numeric value.
            int config = int.Parse(additionalData.GetFieldValue("config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);

            int SizeLength = int.Parse(additionalData.GetFieldValue("SizeLength", new char[] { '=' }, new char[] { ';' }));

            int IndexLength = int.Parse(additionalData.GetFieldValue("IndexLength", new char[] { '=' }, new char[] { ';' }));

            int IndexDeltaLength = int.Parse(additionalData.GetFieldValue("IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            int bitrate = 0;
            // Bitrate is optional: when it cannot be parsed it stays 0.
            int.TryParse(additionalData.GetFieldValue("bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(b), config, IndexDeltaLength, IndexLength, SizeLength, bitrate);
        }
        else if (string.Compare(encodingName, Basic.Deprecated.EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null result from the decoder drops this packet without queuing a frame.
            byte[] pcmData = this.AudioBuffer.Decode(b);
            if (pcmData == null)
                return;
            frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(pcmData));
        }
        else if (string.Compare(encodingName, Basic.Deprecated.EncodingFormats.G711A.ToString(), true) == 0)
        {
            byte[] pcmData = this.AudioBuffer.Decode(b);
            if (pcmData == null)
                return;
            frame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(pcmData));

        }
        else if (string.Compare(encodingName, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string additionalData = Encoding.ASCII.GetString(Client.Session.AudioCodecConfig, 4 + encodingNameLen, Client.Session.AudioCodecConfig.Length - 4 - encodingNameLen);

            // The parameter text must be a plain integer and is multiplied by 1000, so "32" gives
            // 32000.
            frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(b), int.Parse(additionalData) * 1000, GBitOrder.MSB);
        }
        else if (string.Compare(encodingName, Basic.Deprecated.EncodingFormats.AMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(b));
        }
        // The frame is published before being queued on the base class.
        FrameProviderBase3.PublishRawFrame(frame);
        base.QueueFrameReceived(frame);



    }
    /// <summary>
    /// Обработчик приема потока с метаданными.
    /// </summary>
    /// <param name="b">Байты прочитанного потока.</param>
    /// <param name="c">Маркер FrameStop.</param>
    protected virtual void OnMetadataDataReceived(byte[] b, bool c) { if (b != null && b.Length != 0) { } }
     /// <summary>
     /// Обработчик широковательных RTSP сообщений. Не ответных.
     /// </summary>
     /// <param name="b">Байты прочитанного потока.</param>
    protected virtual void OnMetadataBytesReceived(byte[] b) { if (b != null && b.Length != 0) { } }
}
