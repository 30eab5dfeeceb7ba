/*
 * Plays an RTSP camera stream by opening an interleaved RTSP session and turning its video and
 * audio callbacks into frames. OpenStream builds the client from the connection parameters and the
 * transport flags, and must succeed before PlaybackLoop, which starts streaming with the three
 * callbacks. Video payloads are split at H.264 start codes and fed to FrameSink. Audio is decoded
 * according to the encoding name stored in the session's audio config, then published and pushed
 * as a sound frame. ClearSources stops and drops the client.
 */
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
// Joined to built classes: its base (the out RtspVideoProviderBase.cs: an H.264 assembler reset with new ids on
// open) is H264FrameProviderBase (PayloadAssembler.AddPayload = FrameSink.ProcessNalUnit), hooks = OpenStream/ClearSources/
// PlaybackLoop; the Caldabex client of 12 arguments is RtspSessionSecondary on RtspClientBase2 (as AudioRtspSourceBase.cs),
// Stop = StopSession, Session.AudioSpecificConfig = Connection.AudioConfigBytes; G726_32/GSM_AMR = the G726/AMR its parser writes.
using RtspVideoProviderBase = H264FrameProviderBase;
using RtspSourceBase = RtspClientBase2;
using InterleavedRtspSource = RtspSessionSecondary;
using SdpParameters = TextParser;

public abstract class RtspAudioVideoProvider : RtspVideoProviderBase
{
    /// <summary>
    /// These flags are read only when OpenStream builds the client, so subclasses must set them
    /// beforehand. UseTcpTransport defaults to false and the others to true.
    /// </summary>
    protected bool UseTcpTransport;
    protected RtspSourceBase Client = null;
    protected bool UseRtcpKeepAlive = true;
    protected bool KeepAliveEnabled = true;
    protected bool AllowUdp = true;

    /// <summary>
    /// Created once and reset on every open, so decoder state does not carry over between
    /// connections.
    /// </summary>
    protected G711Decoder AudioDecoder = new G711Decoder( RawG711UFrame.Granularity() );

    public RtspAudioVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {

	}

    protected override bool OpenStream(CancellationToken token)
    {
        AudioDecoder.Reset();

		// The stream type comes from IsSoundOn: VideoAndAudio if sound is on, otherwise VideoOnly.
		var streamType = RtspStreamType.None;
		if (conParams.IsSoundOn)
			streamType = RtspStreamType.VideoAndAudio;
		else
			streamType = RtspStreamType.VideoOnly;

        base.OpenStream( token );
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
		    // Exceptions from building or starting the session are logged and reported as false
		    // instead of being propagated.
		    return Client.StartSession();
        } catch (Exception e) {
            Logger.Log( string.Format( "Неудачное установление соединения с камерой.\n{0}", e.ToString() ) );
            return false;
        }
	}

    protected override void ClearSources()
    {
        if (Client != null)
        {
		    Client.StopSession();
		    // Cleared so that a later open creates a new client.
		    Client = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Uses Client, which is set only by a successful OpenStream.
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
			// Every NAL unit except the last is passed with marker false; only the last one
			// carries the RTP marker, which ends the frame.
			for (int i = 0; i < frames.Count - 1; i++ )
				FrameSink.ProcessNalUnit( frames[i], 0, frames[i].Length, false, StreamId,  ref startTicks );

			FrameSink.ProcessNalUnit( frames[ frames.Count - 1], 0, frames[ frames.Count - 1].Length, marker, StreamId,  ref startTicks );
		}
    }

    protected virtual void OnAudioData(byte[] data, bool marker)
    {
		if (data == null || data.Length == 0)
			return;

		// The config layout is a 4-byte int length in machine byte order, then the UTF-8 encoding
		// name of that length, then ASCII parameter text. For example, length 3 is followed by
		// "AAC".
		int encodingNameLength = BitConverter.ToInt32( Client.Connection.AudioConfigBytes, 0 );
		string encodingName = Encoding.UTF8.GetString( Client.Connection.AudioConfigBytes, 4, encodingNameLength ).Trim();
		RawSoundFrame frame = null;
		// Names are compared case-insensitively, and an unmatched name leaves frame null so
		// nothing is published.
		if ( string.Compare( encodingName, EncodingFormats.AAC.ToString(), true ) == 0 )
		{
			string str_AfterAVFormat = Encoding.ASCII.GetString( Client.Connection.AudioConfigBytes, 4 + encodingNameLength,  Client.Connection.AudioConfigBytes.Length - 4 - encodingNameLength );
			// config is parsed as hex: "1210" becomes 0x1210 = 4624. The three length fields use
			// int.Parse, which throws on non-numeric text; bitrate uses TryParse and stays 0.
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
			// A null result from Decode produces no frame for this call.
			if (decoded == null)
				return;
			frame = new RawG711UFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( decoded ) );
		}
		else if ( string.Compare( encodingName, EncodingFormats.G726.ToString(), true ) == 0 )
		{
			string str_AfterAVFormat = Encoding.ASCII.GetString( Client.Connection.AudioConfigBytes, 4 + encodingNameLength,  Client.Connection.AudioConfigBytes.Length - 4 - encodingNameLength );
			// The parameter text is read as a number and multiplied by 1000, so "32" gives 32000.
			frame = new RawG726Frame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ), int.Parse( str_AfterAVFormat ) * 1000, GBitOrder.BigEndian );
		}
		else if ( string.Compare( encodingName, EncodingFormats.AMR.ToString(), true ) == 0 )
		{
			frame = new RawGSMAMRFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ) );
		}


        if (frame == null) return;
        // The frame is published as raw first, then pushed through the base sound path.
        FrameProviderBase3.PublishRawFrame( frame );
		base.PushSoundFrame( frame );
    }

    /// <summary>
    /// The only effect is the empty check; subclasses can override it to handle metadata.
    /// </summary>
    protected virtual void OnMetadata(byte[] metadata)
    {
        if (metadata == null || metadata.Length == 0)
			return;
    }
}
