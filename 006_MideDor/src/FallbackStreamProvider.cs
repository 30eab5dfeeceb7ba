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
using Gardalor.Frames.Sound;
using Gardalor.Config;
using Basic.Utils;
using Basic.Utils.Network;
using Basic.Deprecated;
using Basic;
using System.Globalization;

using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using Mpeg4StreamProviderBase2 = Mpeg4RtspSourceBase;
using ParameterStringParser = TextParser;

/// <summary>
/// Базовый класс для MJPEG и MPEG4
/// </summary>
public abstract class FallbackStreamProvider : Mpeg4StreamProviderBase2
{
	/// <summary>
	/// Управляющий объект для установки сессии и приёма потока по RTP
	/// </summary>
    protected RtspClientBase13 Session;
    /// для сборки фреймов покадрового видео, опционально 
    protected FrameAssembler6 Splitter = new FrameAssembler6();
    /// для раскодирования аудиопотока
    protected G711Decoder AudioTranscoder = new G711Decoder(RawG711UFrame.Granularity());

    /// <summary>
    /// конструктор
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public FallbackStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

	/// <summary>
	/// Выполняем установку RTP над HTTP сессии, если это не удалось, 
	/// то выполняем установку RTP над TCP сессии
	/// </summary>
    protected override bool OpenStream( CancellationToken token )
    {
        base.OpenStream( token );
        //сбрасываем состояние
        Splitter.Reset();

        bool isRtpSessionConnected = false;
        //пробуем подключиться по RTP over HTTP
        try
        {
            //ищем порт подключения 80/443
            port 
                = int.Parse( 
                    NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80" ) );
            //инициализация RTP соединения 
            if( conParams.IsSoundOn )
            {
                Session 
                    = new UdpRtspSource(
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
                Session 
                    = new UdpRtspSource(
                        conParams.Login, 
                        conParams.Password, 
                        RtspStreamType.VideoOnly,
                         host, 
                         port,
                         Path2,
                        conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            isRtpSessionConnected = Session.Connect();
        }
        catch( Exception ex)
        {
            Logger.WriteExceptionInfo(ex, 
                "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }
        //в случае неудачи - пробуем подключиться по RTP over TCP 
        if( !isRtpSessionConnected )
        {
            try
            {
                if(Session != null)
                {
                    Session.Stop();
                    Session = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            port = 554;

            if( conParams.IsSoundOn )
            {
                Session
                    = new TcpRtspSource(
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
                Session
                    = new TcpRtspSource(
                        conParams.Login, 
                        conParams.Password, 
                        RtspStreamType.VideoOnly,
                         host, 
                         port, 
                         Path2, 
                        conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            try
            {
                isRtpSessionConnected = Session.Connect();
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionInfo(ex,
                "Ошибка при подключении к камере по RTP over TCP, сейчас будет выполнена попыка подключения по RTP over UDP.");
            }
        }

        return isRtpSessionConnected;
    }

	/// <summary>
	/// закрывает RTP сессию, чтобы при закрытии потока можно было корректно вызвать метод приёма фреймов
	/// и корректно закрыть поток.
	/// </summary>
	protected override void ClearSources()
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
	/// принимаем RTP фреймы
	/// </summary>
    protected override void PlaybackLoop( CancellationToken token )
    {
        Session.StartReceiving(
        //подключаем обработчики аудио и видео фреймов
        OnVideoData, OnSoundData, token );
    }

    /// <summary>
    /// обработчик видео фреймов из RTP потока (может быть сколь угодно много расширен и перегружен в классах потомках)
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="isMarker"></param>
    protected virtual void OnVideoData( byte[] buffer, bool isMarker )
    {
        //буфер может быть пустым, например при потере соединения. 
        //вызывается для корректного завершения фрейма
        if( buffer == null || buffer.Length == 0 )
        {
            Splitter.Reset();
            return;
        }

        // собираем покадровое видео
        byte[] assembled = Splitter.AppendChunk( buffer, isMarker );
        if(assembled != null)
        {
            List<byte[]> parts = FrameAssembler6.SplitByMarker( assembled, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4) );

            foreach(byte[] part in parts)
            {
                if(part != null && part.Length != 0)
                {
                    FrameParser.ParseChunk( 
                        part, 0, part.Length, StreamId, ref startTicks );
                }
            }                
        }
    }

	/// <summary>
	/// обработчик аудио фреймов из RTP потока (может быть сколь угодно много расширен и перегружен в классах потомках)
	/// </summary>
	/// <param name="buffer"></param>
	/// <param name="isMarker"></param>
    protected virtual void OnSoundData( byte[] buffer, bool isMarker )
    {
        //буфер может быть пустым, например при потере соединения
        if( buffer == null || buffer.Length == 0 )
        {
            return ;
        }

        //запоминаем формат потока
        
        byte[] soundFormatData = Session.StreamInfo.AudioConfigBytes;
        if( soundFormatData == null || soundFormatData.Length < 4 )
        {
            return;
        }
        int metaLenght = BitConverter.ToInt32(soundFormatData, 0);//длина хэдера, первые четыре байта.
        if( metaLenght < 0 || metaLenght > soundFormatData.Length - 4 )
        {
            return;
        }
        string formatName = Encoding.UTF8.GetString(soundFormatData, 4, metaLenght).Trim();

        RawSoundFrame frame = null;
        //если формат аудио потока:
        //RTP_AAC
        if( string.Compare( formatName ,EncodingFormats.MPEG4_AAC.ToString( ) , true ) == 0 )
        {
            string formatConfigString = Encoding.ASCII.GetString(Session.StreamInfo.AudioConfigBytes, 4 + metaLenght, Session.StreamInfo.AudioConfigBytes.Length - 4 - metaLenght);
            int config = int.Parse(ParameterStringParser.GetFieldValue(formatConfigString, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse( ParameterStringParser.GetFieldValue( formatConfigString , "SizeLength" , new char[] { '=' } , new char[] { ';' } ) );
            int indexLength = int.Parse( ParameterStringParser.GetFieldValue( formatConfigString , "IndexLength" , new char[] { '=' } , new char[] { ';' } ) );
            int indexDeltaLength = int.Parse(ParameterStringParser.GetFieldValue( formatConfigString , "IndexDeltaLength" , new char[] { '=' } , new char[] { ';' } ) );

            int bitrate = 0;
            int.TryParse( ParameterStringParser.GetFieldValue( formatConfigString , "bitrate" , new char[] { '=' } , new char[] { ';' } ) , out bitrate );

            frame = new RawRTPAACFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( buffer ), config, indexDeltaLength, indexLength, sizeLength, bitrate );
        }
        //PCMU
        else if( string.Compare( formatName , EncodingFormats.G711.ToString( ) , true ) == 0 )
        {
            byte[] data = AudioTranscoder.Decode( buffer );
            if( data == null )
            {
                return;
            }
            frame = new RawG711UFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ) );
        }
        //PCMA
        else if( string.Compare( formatName , EncodingFormats.G711A.ToString( ), true ) == 0 )
        {
            byte[] data = AudioTranscoder.Decode( buffer );
            if( data == null )
            {
                return;
            }
            frame = new RawG711AFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ) );
        }
        //G726
        else if( string.Compare( formatName , EncodingFormats.G726.ToString( ), true ) == 0 )
        {
            string formatConfigString = Encoding.ASCII.GetString( Session.StreamInfo.AudioConfigBytes , 4 + metaLenght , Session.StreamInfo.AudioConfigBytes.Length - 4 - metaLenght );
            frame = new RawG726Frame( ReferencedBytesFactory.CreateReferencedBytesFrom( buffer ) , int.Parse( formatConfigString ) * 1000 , GBitOrder.LittleEndian );
        }
        //AMR
        else if (string.Compare(formatName, EncodingFormats.AMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
        }

        if (frame == null) return;
        FrameProviderBase3.PublishRawFrame( frame );
        base.PushSoundFrame( frame );
    }
}
