using System;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using System.Globalization;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Общий для всех ONVIF-менеджеров класс
/// </summary>
public abstract class RtpOverHttpStreamProvider: RtpStreamProviderBase
{
    protected bool IsSessionSecured;
    /// <summary>
    /// Подключение к камере
    /// </summary>
    protected RtspClientBase RtspClient;
    /// <summary>
    /// These flags are read only when ConnectCamera builds the client, so a derived class must set
    /// them before connecting.
    /// </summary>
    protected bool EnableKeepAlive = true;
    protected bool EnableAuthentication = true;
    protected bool EnableRtcp = true;
    protected bool EnableTimestamps = true;
    protected G711Decoder AudioDecoder = new G711Decoder( RawG711UFrame.Granularity() );

    public RtpOverHttpStreamProvider( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams )
    {
    }

    /// <summary>
    /// Выполняет попытку подключения и возвращает успешность операции
    /// </summary>
    protected override bool ConnectCamera()
    {
        // The stream type comes from two flags. Sound alone gives video and audio, detection alone
        // gives video and metadata, both give all three, and neither gives video only.
        RtspStreamType streamType = RtspStreamType.None;
        if( conParams.IsSoundOn )
        {
            streamType = RtspStreamType.VideoAndAudio;
        }
        else
        {
            streamType = RtspStreamType.VideoOnly;
        }
        if( conParams.IsCamMDEnabled )
        {
            if( streamType == RtspStreamType.VideoAndAudio )
            {
                streamType = RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                streamType = RtspStreamType.VideoAndMetadata;
            }
        }
        // The base call resets the assembler and starts a new stream and channel with zero
        // counters before the client exists, so a new connection never continues the old frame
        // numbering.
        base.ConnectCamera();
        bool connected = false;
        RtspClient = new RtpOverHttpClient4( conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, EnableAuthentication, IsSessionSecured, EnableKeepAlive, EnableTimestamps, EnableRtcp, conParams.IsIpv6Enabled );
        connected = RtspClient.Connect();
        // Only a false result from the HTTP attempt triggers the TCP attempt with the same
        // parameters. An exception from the first Connect is not caught here and skips the
        // fallback.
        if( !connected )
        {
            Logger.Error( "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP." );
            RtspClient = new RtpOverTcpClient( conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, EnableAuthentication, IsSessionSecured, EnableKeepAlive, EnableTimestamps, EnableRtcp, conParams.IsIpv6Enabled );
            connected = RtspClient.Connect();
        }
        return connected;
    }
    /// <summary>
    /// Метод, работающий в отсоединившемся потоке, вызывается непосредственно перед
    /// его окончанием
    /// </summary>
    protected override void DisconnectCamera()
    {
        try
        {
            if( RtspClient != null )
            {
                RtspClient.Disconnect();
                RtspClient = null;
            }
        }
        catch( Exception )
        {
            // The reference is cleared even when Disconnect throws, so a later call does not
            // disconnect the same client again. The exception still propagates.
            RtspClient = null;
            throw;
        }
    }
    /// <summary>
    /// Метод, работающий в отсоединившемся потоке, отвечающий за установку событий плеера.
    /// </summary>
    protected override void SubscribeFrames()
    {
        // This needs the client set by a successful ConnectCamera. The handlers run on the
        // client's thread.
        RtspClient.Subscribe( new Action<byte[],bool>( OnVideoDataReceived ), new Action<byte[], bool>( OnAudioDataReceived ), new Action<byte[],bool>(OnMetadataReceived), new Action<byte[]>( OnEventReceived ) );
    }
    /// <summary>
    /// Обработчик события прихода видео фрейма от камеры, понятное дело что он будет вызван в неосновном потоке
    /// </summary>
    /// <param name="data">данные полученного фрейма</param>
    /// <param name="isKeyFrame">true тогда и только тогда, когда данный фрейм является фреймом ключевого кадра видеопотока</param>
    protected virtual void OnVideoDataReceived( byte[] data, bool isKeyFrame )
    {
        if( data == null || data.Length == 0 )
        {
            return;
        }
        // Every NAL unit but the last goes in as non-key. The key-frame flag travels only with the
        // last unit, so the assembler sees it once per packet.
        var nalUnits = FrameSplitter3.Split( data, FrameStartCodes.GetFrameStartBytes( Gardalor.Config.VideoStreamFormats.H264 ) );
        if( nalUnits.Count > 0 )
        {
            for( int i = 0; i < nalUnits.Count - 1; i++ )
            {
                FrameAssembler.AddPayload( nalUnits[ i ], 0, nalUnits[ i ].Length, false, StreamId, ref FrameIndex );
            }
            FrameAssembler.AddPayload( nalUnits[ nalUnits.Count - 1 ], 0, nalUnits[ nalUnits.Count - 1 ].Length, isKeyFrame, StreamId, ref FrameIndex );
        }
    }
    /// <summary>
    /// Обработчик события прихода аудио фрейма от камеры, понятное дело что он будет вызван в неосновном потоке
    /// </summary>
    /// <param name="data">фрейм</param>
    /// <param name="isLast">признак последнего фрейма с точки зрения RTP</param>
    protected virtual void OnAudioDataReceived( byte[] data, bool isLast )
    {
        if( data == null || data.Length == 0 )
        {
            return;
        }
        // Audio info layout is a 4-byte length in machine byte order, then the encoding name in
        // UTF-8, then ASCII parameter text. With a length of 3, the name fills bytes 4 to 6 and
        // the parameters start at byte 7.
        int nameLength = BitConverter.ToInt32( RtspClient.AudioInfo.Data, 0 );
        string encodingName = Encoding.UTF8.GetString( RtspClient.AudioInfo.Data, 4, nameLength ).Trim();
        RawSoundFrame frame = null;
        // Names are matched against the format names case-insensitively, after trimming.
        if( string.Compare( encodingName, Basic.Deprecated.EncodingFormats.AAC.ToString(), true ) == 0 )
        {
            string parameters = Encoding.ASCII.GetString( RtspClient.AudioInfo.Data, 4 + nameLength, RtspClient.AudioInfo.Data.Length - 4 - nameLength );
            // config is read as hex. A missing or malformed config, SizeLength, IndexLength or
            // IndexDeltaLength makes int.Parse throw out of the handler.
            int config = int.Parse( ConfigParser.ExtractValue( parameters, "config", new char[]{ '=' }, new char[]{ ';' } ), NumberStyles.AllowHexSpecifier );
            int sizeLength = int.Parse( ConfigParser.ExtractValue( parameters, "SizeLength", new char[]{ '=' }, new char[]{ ';' } ) );
            int indexLength = int.Parse( ConfigParser.ExtractValue( parameters, "IndexLength", new char[]{ '=' }, new char[]{ ';' } ) );
            int indexDeltaLength = int.Parse( ConfigParser.ExtractValue( parameters, "IndexDeltaLength", new char[]{ '=' }, new char[]{ ';' } ) );
            int bitrate = 0;
            // bitrate is optional and stays 0 when its value does not parse.
            int.TryParse( ConfigParser.ExtractValue( parameters, "bitrate", new char[]{ '=' }, new char[]{ ';' } ), out bitrate );
            frame = new RawRTPAACFrame( ReferencedBytes.CreateReferencedBytesFrom( data ), config, indexDeltaLength, indexLength, sizeLength, bitrate );
        }
        else if( string.Compare( encodingName, Basic.Deprecated.EncodingFormats.G711u.ToString(), true ) == 0 )
        {
            byte[] decoded = AudioDecoder.Decode( data );
            // A null result from the decoder drops this packet with no sound frame.
            if( decoded == null )
            {
                return;
            }
            frame = new RawG711UFrame( ReferencedBytes.CreateReferencedBytesFrom( decoded ) );
        }
        else if( string.Compare( encodingName, Basic.Deprecated.EncodingFormats.G711a.ToString(), true ) == 0 )
        {
            byte[] decoded = AudioDecoder.Decode( data );
            if( decoded == null )
            {
                return;
            }
            frame = new RawG711AFrame( ReferencedBytes.CreateReferencedBytesFrom( decoded ) );
        }
        else if( string.Compare( encodingName, Basic.Deprecated.EncodingFormats.G726.ToString(), true ) == 0 )
        {
            string bitrateText = Encoding.ASCII.GetString( RtspClient.AudioInfo.Data, 4 + nameLength, RtspClient.AudioInfo.Data.Length - 4 - nameLength );
            // The parameter text is a rate in kbit/s, so "32" becomes 32000 bit/s. Text that is
            // not a number makes int.Parse throw.
            frame = new RawG726Frame( ReferencedBytes.CreateReferencedBytesFrom( data ), int.Parse( bitrateText )*1000, GBitOrder.Significant );
        }
        else if( string.Compare( encodingName, Basic.Deprecated.EncodingFormats.GSM.ToString(), true ) == 0 )
        {
            frame = new RawGSMAMRFrame( ReferencedBytes.CreateReferencedBytesFrom( data ) );
        }
        FrameProviderBase2.PrepareFrame( frame );
        base.OnSoundFrame( frame );
    }
    /// <summary>
    /// Обработчик события прихода пакета РТата, понятное дело что он будет вызван в неосновном потоке
    /// </summary>
    /// <param name="data">данные полученного пакета</param>
    /// <param name="isLast">флаг отметки о том, что данный пакет является последним пакетом фрейма с точки зрения RTPата</param>
    protected virtual void OnMetadataReceived( byte[] data, bool isLast )
    {
        if( data == null || data.Length == 0 )
        {
            // Only the empty check is done here. Derived providers override this to use metadata.
            return;
        }
    }
    /// <summary>
    /// Обработчик события прихода ОСТАЛЬНЫХ пакетов, понятное дело что он будет вызван в неосновном потоке, например GET_PARAMETER.
    /// Так как тут заранее не известно про то, что будет в этих пакетах то пусть вызывающие сами думают
    /// </summary>
    /// <param name="data">данные полученного пакета</param>
    protected virtual void OnEventReceived( byte[] data )
    {
        if( data == null || data.Length == 0 )
        {
            // Only the empty check is done here. Derived providers override this to read other
            // packets.
            return;
        }
    }
}
