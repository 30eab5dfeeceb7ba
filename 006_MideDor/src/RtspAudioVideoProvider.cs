using System;
using System.Text;
using Basic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Config;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Threading;
using EncodingFormats = Basic.Deprecated.EncodingFormats;

public abstract class RtspAudioVideoProvider : RtspVideoProviderBase
{
    protected bool UseTcpTransport;
    protected RtspSourceBase Client = null;
    protected bool UseRtcpKeepAlive = true;
    protected bool KeepAliveEnabled = true;
    protected bool AllowUdp = true;

    protected G711Decoder AudioDecoder = new G711Decoder( RawG711UFrame.Granularity() );

    public RtspAudioVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {

	}

    protected override bool OpenConnection(CancellationToken token)
    {
        AudioDecoder.Clear();

		var streamType = RtspStreamType.None;
		if (conParams.IsSoundOn)
			streamType = RtspStreamType.VideoAndAudio;
		else
			streamType = RtspStreamType.VideoOnly;

        base.OpenConnection( token );
        try {
		    Client = new InterleavedRtspSource( conParams.Login, 
                conParams.Password,
			    streamType,
			    host, port, Path2,
                conParams.IsNarrow,
				KeepAliveEnabled,
                UseTcpTransport,
				UseRtcpKeepAlive,
				AllowUdp,
				conParams.IsIpv6Enabled );
		    return Client.StartSession();
        } catch (Exception e) {
            Logger.Log( string.Format( "Неудачное установление соединения с камерой.\n{0}", e.ToString() ) );
            return false;
        }
	}

    protected override void CloseConnection()
    {
        if (Client != null)
        {
		    Client.Stop();
		    Client = null;
        }
    }

    protected override void StartStreaming(CancellationToken token)
    {
        Client.StartStreaming(OnVideoData, OnAudioData, OnMetadata, token);
    }

    protected virtual void OnVideoData(byte[] data, bool marker)
    {
		if (data == null || data.Length == 0)
			return;

		var frames = ByteChunkBuffer.SplitFramesOnDelimiter( data, 
			FrameStartCodes.GetFrameStartBytes( VideoStreamFormats.H264 ) );
			
		if (frames.Count > 0)
		{
			for (int i = 0; i < frames.Count - 1; i++ )
				PayloadAssembler.AddPayload( frames[i], 0, frames[i].Length, false, StreamId,  ref FrameTimestamp );

			PayloadAssembler.AddPayload( frames[ frames.Count - 1], 0, frames[ frames.Count - 1].Length, marker, StreamId,  ref FrameTimestamp );
		}
    }

    protected virtual void OnAudioData(byte[] data, bool marker)
    {
		if (data == null || data.Length == 0)
			return;

		int encodingNameLength = BitConverter.ToInt32( Client.Session.AudioSpecificConfig, 0 );
		string encodingName = Encoding.UTF8.GetString( Client.Session.AudioSpecificConfig, 4, encodingNameLength ).Trim();
		RawSoundFrame frame = null;
		if ( string.Compare( encodingName, EncodingFormats.AAC.ToString(), true ) == 0 )
		{
			string str_AfterAVFormat = Encoding.ASCII.GetString( Client.Session.AudioSpecificConfig, 4 + encodingNameLength,  Client.Session.AudioSpecificConfig.Length - 4 - encodingNameLength );
			int config = int.Parse( SdpParameters.GetFieldValue( str_AfterAVFormat, "config", new char[] { '=' }, new char[] { ';' } ), System.Globalization.NumberStyles.AllowHexSpecifier );
			int sizeLength = int.Parse( SdpParameters.GetFieldValue( str_AfterAVFormat, "SizeLength", new char[] { '=' }, new char[] { ';' } ) );
			int indexLength = int.Parse( SdpParameters.GetFieldValue( str_AfterAVFormat, "IndexLength", new char[] { '=' }, new char[] { ';' } ) );
			int indexDeltaLength = int.Parse( SdpParameters.GetFieldValue( str_AfterAVFormat, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' } ) );
			int bitrate = 0;
			int.TryParse( SdpParameters.GetFieldValue( str_AfterAVFormat, "bitrate", new char[] { '=' }, new char[] { ';' } ), out bitrate );
			frame = new RawRTPAACFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ), config, indexDeltaLength, indexLength, sizeLength, bitrate );
		}
		else if ( string.Compare( encodingName, EncodingFormats.G711U.ToString(), true ) == 0 )
		{
			var decoded = AudioDecoder.Decode( data );
			if (decoded == null)
				return;
			frame = new RawG711UFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( decoded ) );
		}
		else if ( string.Compare( encodingName, EncodingFormats.G726_32.ToString(), true ) == 0 )
		{
			string str_AfterAVFormat = Encoding.ASCII.GetString( Client.Session.AudioSpecificConfig, 4 + encodingNameLength,  Client.Session.AudioSpecificConfig.Length - 4 - encodingNameLength );
			frame = new RawG726Frame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ), int.Parse( str_AfterAVFormat ) * 1000, GBitOrder.Forward );
		}
		else if ( string.Compare( encodingName, EncodingFormats.GSM_AMR.ToString(), true ) == 0 )
		{
			frame = new RawGSMAMRFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ) );
		}


        FrameProviderBase3.PublishRawFrame( frame );
		base.OnAudioFrame( frame );
    }

    protected virtual void OnMetadata(byte[] metadata)
    {
        if (metadata == null || metadata.Length == 0)
			return;
    }
}
