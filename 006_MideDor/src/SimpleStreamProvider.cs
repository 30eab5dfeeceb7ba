using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Gardalor.MultithreadingHelpers;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Reporting;
using Gardalor.ErrorHandling;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using Gardalor.Frames.Sound;
using Gardalor.Config;
using Basic.Utils;
using Basic.Deprecated;
using Basic;
using System.Globalization;

/// <summary>
//////////////////////////////////////////////////////////////////////////  
// Базовый класс D1.для MJPEG и MPEG4
//////////////////////////////////////////////////////////////////////////  
/// </summary>
public abstract class SimpleStreamProvider : Mpeg4StreamProviderBase2
{
	/// <summary>
	/// Управляющий объект для установки сессии и приёма потока по RTP
	/// </summary>
    protected TcpRtspSource Session;
    /// для сборки фреймов покадрового видео, опционально 
    protected FrameAssembler6 Splitter = new FrameAssembler6();

    /// <summary>
    /// конструктор
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public SimpleStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Устанавливаем сессию RTSP и заставляем камеру слать RTP потоки
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    protected override bool Connect(System.Threading.CancellationToken token)
    {
        base.Connect(token);
        //сбрасываем состояние
        Splitter.Reset();

        if (conParams.IsSoundOn)
        {
            Session =
                new TcpRtspSource(
                    conParams.Login, 
                    conParams.Password, 
                    RtspStreamType.VideoAndAudio, 
                    host, 
                    port, 
                    Path2, 
                    conParams.IsNarrow, conParams.IsIpv6Enabled);
        }
        else
        {
            Session =
                new TcpRtspSource(
                    conParams.Login, 
                    conParams.Password, 
                    RtspStreamType.VideoOnly, 
                    host, 
                    port, 
                    Path2, 
                    conParams.IsNarrow, conParams.IsIpv6Enabled);
        }

        return Session.Connect();
    }

	/// <summary>
	/// закрывает RTP сессию, чтобы при закрытии потока можно было корректно вызвать метод приёма фреймов
	/// и корректно закрыть поток.
	/// </summary>
	protected override void Disconnect()
	{
		try
		{
			if(Session != null) 
			{
		        Session.Stop( ); 
				Session = null; 
			}
		} 
		catch (Exception)
		{
            Session = null;
			throw;
		}
	}

	/// <summary>
	/// обработчик видео фреймов из RTP потока (может быть сколь угодно много расширен и перегружен в классах потомках)
	/// </summary>
	/// <param name="buffer"></param>
	/// <param name="isMarker"></param>
    protected virtual void OnVideoData(byte[] buffer, bool isMarker)
    {
        //буфер может быть пустым, например при потере соединения. 
        //вызывается для корректного завершения фрейма
        if (buffer == null || buffer.Length == 0)
        {
            Splitter.Reset();
            return;
        }

        // собираем покадровое видео
        byte[] assembled = Splitter.AppendChunk( buffer, isMarker );
         if(assembled != null)
         {
            List<byte[]> parts = FrameAssembler6.SplitByMarker( assembled, FrameStartCodes.GetFrameStartBytes( VideoStreamFormats.MPEG4Unknown) );

            foreach (byte[] part in parts)
            {
                if(part != null && part.Length != 0)
                {
                    FrameDetector.ProcessBuffer( 
                        part, 0, part.Length, StreamId, ref FrameTimestamp );
                }
            }
        }
    }

	/// <summary>
	/// обработчик аудио фреймов из RTP потока (может быть сколь угодно много расширен и перегружен в классах потомках)
	/// </summary>
	/// <param name="buffer"></param>
	/// <param name="isMarker"></param>
    protected virtual void OnSoundData(byte[] buffer, bool isMarker)
    {
        //буфер может быть пустым, например при потере соединения
        if (buffer == null || buffer.Length == 0)
        {
            return;
        }

        //запоминаем формат потока
        byte[] soundFormatData = Session.StreamInfo.SoundFormatData;
        if (soundFormatData == null || soundFormatData.Length < 4)
        {
            return;
        }
        int metaLenght = BitConverter.ToInt32(soundFormatData, 0);//длина хэдера, первые четыре байта.
        if (metaLenght < 0 || metaLenght > soundFormatData.Length - 4)
        {
            return;
        }
        string formatName = Encoding.UTF8.GetString(soundFormatData, 4, metaLenght).Trim();

        RawSoundFrame frame = null;
        //RTP_AAC
        if (string.Compare(formatName, EncodingFormats.RTP_AAC.ToString(), true) == 0)
        {
            string formatConfigString = Encoding.ASCII.GetString(Session.StreamInfo.SoundFormatData, 4 + metaLenght, Session.StreamInfo.SoundFormatData.Length - 4 - metaLenght);
            int config = int.Parse(ParameterStringParser.GetFieldValue(formatConfigString, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ParameterStringParser.GetFieldValue(formatConfigString, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ParameterStringParser.GetFieldValue(formatConfigString, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ParameterStringParser.GetFieldValue(formatConfigString, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ParameterStringParser.GetFieldValue(formatConfigString, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        //PCMU
        else if (string.Compare(formatName, EncodingFormats.PCMU.ToString(), true) == 0)
        {
            frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
        }
        //G726
        else if (string.Compare(formatName, EncodingFormats.G726.ToString(), true) == 0)
        {
            string formatConfigString = Encoding.ASCII.GetString(Session.StreamInfo.SoundFormatData, 4 + metaLenght, Session.StreamInfo.SoundFormatData.Length - 4 - metaLenght);
            frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer), int.Parse(formatConfigString) * 1000, GBitOrder.LittleEndian);
        }
        //AMR
        else if (string.Compare(formatName, EncodingFormats.AMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
        }

        if (frame == null)
        {
            return;
        }
        FrameProviderBase3.PublishRawFrame(frame);
        base.OnSoundFrameReceived(frame);
    }

	/// <summary>
	/// принимаем RTP фреймы
	/// </summary>
    protected override void StartStreaming( System.Threading.CancellationToken token )
    {
        Session.StartReceiving(
            OnVideoData, OnSoundData, token );
    }
}
