using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using MideDor.DevCon.Obdalix.Basic.RTP.Core;
using MideDor.DevCon.Obdalix.Basic.RTP.RTCP;
using MideDor.DevCon.Obdalix.Basic.RTP.RTP;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using Gardalor.Config;

/// <summary>
/// Перекрываемый объект захвата фрейма
/// </summary>
public abstract class CaptureCam : VideoFrameSourceBase
{
    #region Переменные

    /// <summary>
    /// Признак чередования потоков в RTSP-соединении
    /// </summary>
    protected bool IsInterleaved;

    /// <summary>
    /// Транспортный объект RTSP
    /// </summary>
    protected RtspSession Client = null;

    /// <summary>
    /// Признак переподключения
    /// </summary>
    protected bool EnableReconnect = true;

    /// <summary>
    /// Признак повторных попыток
    /// </summary>
    protected bool EnableRetry = true;

    /// <summary>
    /// Признак поддержания соединения
    /// </summary>
    protected bool EnableKeepAlive = true;

    /// <summary>
    /// Признак ресинхронизации
    /// </summary>
    protected bool EnableResync = true;

    /// <summary>
    /// Объект сборки фреймов из пакетов
    /// </summary>
    protected FrameAssembler6 Assembler = new FrameAssembler6();

    /// <summary>
    /// Декодер аудио G711
    /// </summary>
    protected G711Decoder Codec = new G711Decoder(RawG711UFrame.Granularity());

    #endregion

    #region Конструктор

    /// <summary>
    /// Конструктор с параметрами
    /// </summary>        
    /// <param name="conParams">Параметры подключения</param>
    public CaptureCam(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams) 
    {
    }

    #endregion

    #region Методы

    /// <summary>
    /// Выполняется при начале захвата
    /// Override проводить стартовую инициализацию данных
    /// </summary>
    /// <returns>Возвращает true – если код инициализации выполнен успешно</returns>
    protected override bool OpenStream()
    {
        RtspStreamType rType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            rType = RtspStreamType.VideoAndAudio;
        else
            rType = RtspStreamType.VideoOnly;

        if (conParams.IsCamMDEnabled)
        {
            if ( rType == RtspStreamType.VideoAndAudio )
                rType = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                rType = RtspStreamType.VideoAndMetadata;
        }

        base.OpenStream();

        Assembler.Reset();

        Client = new RtspSession(conParams.Login, conParams.Password, rType, Host, Port, Path, 
            conParams.IsNarrow, EnableRetry, IsInterleaved, EnableReconnect, EnableKeepAlive, 
            EnableResync, conParams.IsIpv6Enabled);

        return Client.SetupConection();
    }

    /// <summary>
    /// Выполняется при остановке захвата
    /// Override закрывать объекты в данном методе
    /// </summary>
    protected override void CloseStream()
    {
        try
        {
            if (Client != null)
            {
                Client.FinalDisconnection();
                Client = null;
            }
        }
        catch (Exception)
        {
            Client = null;
            throw;
        }
    }

    /// <summary>
    /// Выполняется при приходе фрейма видео RTSP без расширения
    /// </summary>
    /// <param name="outBuffer">Массив с полученными данными</param>
    /// <param name="bMarkerBit">Бит маркировки</param>
    protected virtual void OutFrameRTSP(byte[] outBuffer, bool bMarkerBit)
    {
        if (outBuffer == null || outBuffer.Length == 0)
        {
            Assembler.Reset();
            return;
        }

        byte[] frame2parse = Assembler.ConcatFrame(outBuffer, bMarkerBit);
        if (frame2parse != null)
        {
            List<byte[]> mpeg4frames = FrameAssembler6.SplitBinFrame(frame2parse, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));               

            foreach (var frameItem in mpeg4frames)
            {
                if (frameItem == null || frameItem.Length == 0)
                    continue;

                Reassembler.ParseFrame(frameItem, 0, frameItem.Length, StreamId, ref FrameIndex);
            }     
       }
    }

    /// <summary>
    /// Выполняется при приходе фрейма аудио RTSP c расширением
    /// </summary>
    /// <param name="outBuffer">Массив с полученными данными</param>
    /// <param name="bMarkerBit">Бит маркировки</param>
    protected virtual void OnSoundData(byte[] outBuffer, bool bMarkerBit)
    {
        if (outBuffer == null || outBuffer.Length == 0)
            return;

        if (Client._rExtension.Data == null || Client._rExtension.Data.Length < 4)
            return;

        Int32 len = BitConverter.ToInt32(Client._rExtension.Data, 0x00);
        if (len < 0 || len > Client._rExtension.Data.Length - 4)
            return;

        string strPaylType = System.Text.Encoding.UTF8.GetString(Client._rExtension.Data, 0x04, len).Trim();

        RawSoundFrame parsedFrame = null; 

        if (String.Compare(strPaylType, EncodingFormats.RtspFormatMre4.ToString(), true) == 0)
        {
           string strExData = System.Text.Encoding.ASCII.GetString(Client._rExtension.Data, 0x04 + len, Client._rExtension.Data.Length - 4 - len);

           int configLen        = int.Parse(ConfigParser.ExtractValue(strExData, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
           int sizeLength       = int.Parse(ConfigParser.ExtractValue(strExData, "SizeLength", new char[] { '=' }, new char[] { ';' }));
           int indexLength      = int.Parse(ConfigParser.ExtractValue(strExData, "IndexLength", new char[] { '=' }, new char[] { ';' }));
           int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(strExData, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            int bitrate = 0; 
            int.TryParse(ConfigParser.ExtractValue(strExData, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            parsedFrame = new RawRTPAACFrame(
                ReferencedBytes.CreateReferencedBytesFrom(outBuffer),
                configLen,
                indexDeltaLength,
                indexLength,
                sizeLength,
                bitrate);
        }
        else if (String.Compare(strPaylType, EncodingFormats.RtspFormatPcma.ToString(), true) == 0)
        {
            byte[] pcm8Buffer = Codec.G711uTo8PCMData(outBuffer); 
            if (pcm8Buffer == null)
                return;

            parsedFrame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm8Buffer));
            
        }
        else if (String.Compare(strPaylType, EncodingFormats.RtspFormatG726.ToString(), true) == 0)
        {
            string strExData = System.Text.Encoding.ASCII.GetString(Client._rExtension.Data, 0x04 + len, Client._rExtension.Data.Length - 4 - len);
            parsedFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(outBuffer), Int32.Parse(strExData) * 1000, GBitOrder.Left);
        }
        else if (String.Compare(strPaylType, EncodingFormats.RtspFormatAmr.ToString(), true) == 0)
        {
            parsedFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(outBuffer));
        }

        FrameProviderBase2.OnRawFrameArrived(parsedFrame);
        base.AddSoundFrame2Queues(parsedFrame);
    }
    
    /// <summary>
    /// Выполняется при приходе фрейма метаданных
    /// </summary>
    /// <param name="outBuffer">Массив с полученными данными</param>
    /// <param name="bMarkerBit">Бит маркировки</param>
    protected virtual void OnMetadata(byte[] outBuffer, bool bMarkerBit)
    {
        if (outBuffer == null || outBuffer.Length == 0)
            return;
    }

    /// <summary>
    /// Выполняется при приходе данных событий
    /// </summary>
    /// <param name="outBuffer">Массив с полученными данными</param>
    protected virtual void OnEventData(byte[] outBuffer)
    {
        if (outBuffer == null || outBuffer.Length == 0)
            return;
    }

    /// <summary>
    /// Выполняется при старте потока
    /// </summary>
    protected override void RegisterHandlers() 
    {
        // подписка на события
        Client.Subscribe(OutFrameRTSP, OnSoundData, OnMetadata, OnEventData);
    }
    #endregion
}
