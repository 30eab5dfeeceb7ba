/*
 * Provides an RTSP camera source with optional sound. TryConnect chooses a video-only or
 * video-and-audio stream from the sound setting, then builds an RtspAudioVideoSession and connects
 * it. HandleSoundData needs that session: it reads the codec name from the session's metadata
 * buffer, wraps the audio bytes in the matching raw frame, and passes the frame on.
 */
using System;
using System.Text;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.CNB.Basic.RTP.Core;

/// <summary>
/// Класс для поддержки протокола RTSP.
/// </summary>
public abstract class CameraStreamBase2 : RtspSoundStreamSource
{

	public CameraStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base( conParams, subParams ) { }

    #region методы
    /// <summary>
    /// Устанавливает соединение с камерой.
    /// </summary>
    protected override bool TryConnect( CancellationToken ct )
    {
        RtspStreamType rtspStreamType = RtspStreamType.None;

        if ( conParams.IsSoundOn )
        {
            rtspStreamType = RtspStreamType.VideoAndAudio;
        }

        else
        {
            rtspStreamType = RtspStreamType.VideoOnly;
        }

        
        // The base step runs first, but only the session's Connect result is returned.
        base.TryConnect( ct );
        try
        {
            rtspClient = new RtspAudioVideoSession ( conParams.Login, conParams.Password, rtspStreamType,
                host, RtspPort, Path2, conParams.IsNarrow, this.sendKeepAlive,
                this.useTcpTransport, this.authenticateRequests, 
                this.requestAudioTrack, requestVideoTrack, conParams.IsIpv6Enabled );
            // An exception from building or connecting the session is logged and turns into false.
            return rtspClient.Connect();
        }
        catch ( Exception e )
        {
            Logger.Log( string.Format( "Неудачное установление соединения с камерой.\n{0}", e.ToString() ) );
            return false;
        }
    }

    /// <summary>
    /// Метод, отвечающий за обработку звуковых данных.
    /// </summary>
    /// <param name="buffer">буфер звуковых данных.</param>
    /// <param name="isMetadata">возвращает true, если текущий поток аудио и данные из него являются метаданными; в противном случае - false.
    /// </param>
    protected virtual void HandleSoundData( byte[] buffer, bool isMetadata )
    {
        if ( buffer == null || buffer.Length == 0 ) 
            return;

        // The metadata buffer holds a 4-byte length, read in machine byte order, then that many
        // UTF-8 bytes of codec name. For example, a length of 4 puts the name in bytes 4–7, and
        // any text from byte 8 to the end is used below.
        int nMetadataNameLength = BitConverter.ToInt32( rtspClient.Session.metadataBuffer, 0 );

        string codecName = Encoding.UTF8.GetString( rtspClient.Session.metadataBuffer, 4,
            nMetadataNameLength ).Trim();

        RawSoundFrame frame = null;

        // The G726 match ignores case; the "l16" comparison below does not.
        if ( string.Compare( codecName, EncodingFormats.G726.ToString(), true ) == 0 )
        {
            string strSamplesAmount = Encoding.UTF8.GetString( rtspClient.Session.metadataBuffer, 4 + nMetadataNameLength, 
                rtspClient.Session.metadataBuffer.Length - 4 - nMetadataNameLength );

            // The trailing text is parsed and multiplied by 1000, so "32" gives 32000. Text that
            // does not parse makes int.Parse throw, and nothing here catches it.
            frame = new RawG726Frame( ReferencedBytesFactory.CreateReferencedBytesFrom( buffer ), int.Parse( strSamplesAmount ) * 1000, 
                GBitOrder.BIG );
        }
        else if ( string.Compare( codecName, "l16" ) == 0 ) 
        {
            frame = new RawPCMFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( buffer ), 8000, 16, 1, GBitOrder.BIG );
        }
        else // G.711 
        {
            // Every codec not matched above is handled as G.711. A null conversion result drops
            // the data.
            byte[] converted = g711Decoder.ConvertG711ALawToG711U( buffer );

            if ( converted == null )
                return;

            frame = new RawG711UFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( converted ) );
        }

        // The frame is published first, then handed to the base's NewFrame.
        FrameProviderBase3.PublishRawFrame( frame );

        base.NewFrame( frame );
    }
    #endregion
}
