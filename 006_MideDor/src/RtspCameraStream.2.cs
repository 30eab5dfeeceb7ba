/*
 * Drives an RTSP camera connection and turns the data it delivers into published frames. Connect
 * picks a stream type from the sound and camera-metadata settings, runs the base reset, then
 * builds an RTPClient from the current flag values and establishes the session. StartReceiving
 * needs that session and hands it four callbacks. Video data is split on H264 start codes and fed
 * to the inherited extractor. Audio data is decoded according to the encoding name held in the
 * session's AudioSpecificConfig, then published and passed to subscribers. Disconnect stops and
 * drops the session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;

using Basic.Deprecated;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;

/// <summary>
/// The flag fields are bools copied into the RTPClient constructor at Connect, so a change made
/// later takes effect only on the next Connect.
/// </summary>
public abstract class RtspCameraStream : VideoCameraStream
{
    #region переменные

    /// <summary>
    /// RTSP-сессия с камерой
    /// </summary>
    protected RtspSession5 session;
    /// <summary>
    /// флаг управляет отправкой RTCP keep-alive в ходе трансляции
    /// </summary>
    protected bool sendRtcpKeepAlive = true;
    /// <summary>
    /// флаг управляет использованием UDP как запасного транспорта
    /// </summary>
    protected bool useUdpFallback = true;
    /// <summary>
    /// признак подключения к камере
    /// </summary>
    protected bool isConnected;
    /// <summary>
    /// флаг управляет использованием keep-alive
    /// </summary>
    protected bool keepAliveEnabled = true;
    /// <summary>
    /// флаг управляет использованием TCP-транспорта
    /// </summary>
    protected bool useTcpTransport = true;

    /// <summary>
    /// декодер звука G711
    /// </summary>
    protected G711Decoder audioDecoder = new G711Decoder( RawG711UFrame.Granularity() );

    #endregion

    #region конструктор
    public RtspCameraStream( Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams )
        : base( conParams, subParams )
    {
    }
    #endregion

    #region методы

    #region протоколо-зависимые функции


    /// <summary>
    /// устанавливает RTSP-сессию с камерой
    /// </summary>
    /// <returns></returns>
    protected override bool Connect( CancellationToken token )
    {
        // Starts at None, but every path below overwrites it. With sound and camera metadata both
        // on, it goes VideoAndAudio and then VideoaAndAudioAndMetadata; with both off it stays
        // VideoOnly.
        MideDor.DevCon.Obdalix.Basic.RTP.Core.RtspStreamType rTCPTransferType = RtspStreamType.None;

        if ( conParams.IsSoundOn )
        {
            rTCPTransferType = RtspStreamType.VideoAndAudio;
        }
        else
        {
            rTCPTransferType = RtspStreamType.VideoOnly;
        }
        if ( conParams.IsCamMDEnabled )
        {
            if ( rTCPTransferType == RtspStreamType.VideoAndAudio ) rTCPTransferType = RtspStreamType.VideoaAndAudioAndMetadata;
            else rTCPTransferType = RtspStreamType.VideoAndMetadata;
        }

        // Runs before the session is created, so the extractor is reset and StreamId and
        // FrameTimestamp are fresh before any data can arrive; its return value is not used.
        base.Connect( token );
        try
        {
            session = new RTPClient( conParams.Login, conParams.Password, rTCPTransferType, this.host, this.port, this.Path2, conParams.IsNarrow, this.keepAliveEnabled,
                this.isConnected, this.sendRtcpKeepAlive, this.useUdpFallback, this.useTcpTransport, conParams.IsIpv6Enabled );

            // The session's own success flag becomes Connect's result; an exception from building
            // the client or establishing the session is logged below and turned into false instead
            // of propagating.
            return session.EstablishSession();
        }
        catch ( Exception e )
        {
            Logger.Log( String.Format( "Неудачное установление соединения с камерой.\n{0}", e.ToString() ) );

            return false;
        }
    }

    /// <summary>
    /// закрывает RTSP-сессию с камерой
    /// </summary>
    protected override void Disconnect()
    {
        try
        {
            if ( session != null )
            {
                // If StopSession throws, the null assignment is skipped and the exception
                // propagates, so session still refers to the old object.
                session.StopSession();
                session = null;
            }
        }
        catch ( Exception )
        {
            throw;
        }
    }

    protected override void StartReceiving( CancellationToken token )// Конечная точка чтения
    {
        // Needs a session from a successful Connect; with session null this line throws
        // NullReferenceException.
        session.StartReceiving( OnVideoData, OnAudioData, OnMetadata, OnSessionData, token );
    }

    protected virtual void OnVideoData( byte[] Data, bool HaveSeqNumDiscontinuity )
    {
        if ( Data == null || Data.Length == 0 ) return;

        // сначала разделим буфер на блоки, каждый из блоков начинается со стартового кода кадра
        // если промежуточных разделений не было - вернётся массив из одного элемента - исходного буфера
        List<byte[]> listBuffers = RtpFrameBuffer.SplitByDelimiter( Data, FrameStartCodes.GetFrameStartBytes( VideoStreamFormats.H264AVC ) );
        // For example, three parts send the first two with false and only the third with
        // HaveSeqNumDiscontinuity; FrameTimestamp is passed by ref so the extractor can update it
        // in place.
        if ( listBuffers.Count > 0 )
        {
            // все части буфера кроме последней передаём без признака разрыва последовательности
            for( int i = 0; i < listBuffers.Count - 1; i++ )
            {
                frameReceiver.ProcessNalUnit( listBuffers[i], 0, listBuffers[i].Length, false, this.StreamId, ref FrameTimestamp );
            }
            // последнюю часть передаём с признаком разрыва последовательности
            frameReceiver.ProcessNalUnit( listBuffers[listBuffers.Count - 1], 0, listBuffers[listBuffers.Count - 1].Length, HaveSeqNumDiscontinuity, this.StreamId, ref FrameTimestamp );
        }
    }

    protected virtual void OnAudioData( byte[] Data, bool HaveSeqNumDiscontinuity )
    {
        if ( Data == null || Data.Length == 0 ) return;

        // AudioSpecificConfig is read as a four-byte integer N in machine byte order, then N bytes
        // of UTF-8 encoding name, then ASCII parameter text up to the end. With N = 4, bytes 4 to
        // 7 hold the name and the parameters start at byte 8.
        int tmpConfig = BitConverter.ToInt32( this.session.State.AudioSpecificConfig, 0 );
        String encoding = Encoding.UTF8.GetString( this.session.State.AudioSpecificConfig, 4, tmpConfig ).Trim();

        RawSoundFrame frame = null;
        // Names are compared ignoring case, and only the first matching branch builds a frame.
        if ( String.Compare( encoding, EncodingFormats.ENCODING_AAC.ToString(), true ) == 0 )
        {
            String fromByteArr = Encoding.ASCII.GetString( this.session.State.AudioSpecificConfig, 4 + tmpConfig, this.session.State.AudioSpecificConfig.Length - 4 - tmpConfig );
            // config is parsed as hexadecimal. It and the three length fields use int.Parse, so an
            // absent or malformed value throws out of this callback, whereas bitrate below falls
            // back to 0 through TryParse.
            int config = int.Parse( StringParser.GetFieldValue( fromByteArr, "config", new char[] { '=' }, new char[] { ';' } ), System.Globalization.NumberStyles.AllowHexSpecifier );
            int SizeLength = int.Parse( StringParser.GetFieldValue( fromByteArr, "SizeLength", new char[] { '=' }, new char[] { ';' } ) );
            int IndexLength = int.Parse( StringParser.GetFieldValue( fromByteArr, "IndexLength", new char[] { '=' }, new char[] { ';' } ) );
            int IndexDeltaLength = int.Parse( StringParser.GetFieldValue( fromByteArr, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' } ) );

            int bitrate = 0;
            int.TryParse( StringParser.GetFieldValue( fromByteArr, "bitrate", new char[] { '=' }, new char[] { ';' } ), out bitrate );

            frame = new RawRTPAACFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( Data ), config, IndexDeltaLength, IndexLength, SizeLength,bitrate );
        }
        else if ( String.Compare( encoding, EncodingFormats.ENCODING_G711u.ToString(), true ) == 0 )
        {
            Byte[] resultClip = audioDecoder.Unpacking( Data );

            // A null result from the decoder drops this packet without publishing anything.
            if ( resultClip == null ) return;
            frame = new RawG711UFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( resultClip ) );
        }
        else if ( String.Compare( encoding, EncodingFormats.ENCODING_G726.ToString(), true ) == 0 )
        {
            String fromByteArr = Encoding.ASCII.GetString( this.session.State.AudioSpecificConfig, 4 + tmpConfig, this.session.State.AudioSpecificConfig.Length - 4 - tmpConfig );
            // The parameter text must be a plain integer and is scaled by 1000, so 32 becomes
            // 32000.
            frame = new RawG726Frame( ReferencedBytesFactory.CreateReferencedBytesFrom( Data ), Int32.Parse( fromByteArr ) * 1000, GBitOrder.NetworkBitOrder );
        }
        else if ( String.Compare( encoding, EncodingFormats.ENCODING_GSManr.ToString(), true ) == 0 )
        {
            frame = new RawGSMAMRFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( Data ) );
        }
        // The frame is published first and then handed to subscribers, in the same order
        // HandleH264Frame uses for video.
        PublishRawFrame( (RawFrame)frame );
        base.bumpSubscriberData( (RawFrame)frame );
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="Data"></param>
    /// <param name="HaveSeqNumDiscontinuity"></param>
    protected virtual void OnMetadata( byte[] Data, bool HaveSeqNumDiscontinuity )
    {
        if ( Data != null )
        {
            if ( Data.Length == 0 )
                return;
        }
    }

    protected virtual void OnSessionData( byte[] Data )
    {
        if ( Data != null )
        {
            if ( Data.Length == 0 )
                return;
        }
    }
    #endregion

    #endregion
}
