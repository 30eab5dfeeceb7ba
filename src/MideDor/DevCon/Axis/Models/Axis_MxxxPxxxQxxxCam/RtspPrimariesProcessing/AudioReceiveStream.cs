/*
 * Receives camera audio and turns it into sound frames passed to the base class's OnSoundFrame.
 * TryStartStreaming first resolves the audio codec through CameraIdentity and stores it in
 * StreamSession, then defers to the base start. ProcessStream creates a SoundDepacketizer and
 * picks a read path from the codec type. Both paths hand every chunk, together with StreamSession,
 * to the same ProcessChunk call.
 */
using System;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Storage;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.RtspPrimariesProcessing
{
	public class AudioReceiveStream : AudioStreamBase
	{
		/// <summary>
		/// Set in TryStartStreaming; ProcessStream reads it to choose the read path, and every
		/// ProcessChunk call receives it.
		/// </summary>
		protected AudioCodec StreamSession;
		private SoundDepacketizer soundDepacketizer;

		public AudioReceiveStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
		{
		}

		/// <summary>
		/// StreamSession is assigned before the base start runs, so it is already set when the base
		/// proceeds.
		/// </summary>
		protected override bool TryStartStreaming(CancellationToken cancellationToken)
		{
			var camConnectionParametersStorage = new CameraIdentity(conParams, subParams);
			this.StreamSession = camConnectionParametersStorage.GetAudioCodec();

			return base.TryStartStreaming(cancellationToken);
		}

		protected override IChunkSource CreateRequestChannel()
		{
			return new ArchiveSubStream(DateTimeProvider.GetCurrentDateTime(), null);
		}

		protected override void ProcessStream(CancellationToken cancellationToken)
		{
			this.soundDepacketizer = new SoundDepacketizer(base.DecoderOptions);
			this.soundDepacketizer.SoundFrame += new Action<RawSoundFrame>(base.OnSoundFrame);
			// A SoundStreamSession codec is read as framed chunks split by PayloadFrameHeader; any
			// other codec is read as raw RTP packets.
			if (this.StreamSession is SoundStreamSession)
			{
				var audioPattern = ChunkReaderFactory.Create<ChannelHeaderBinding>(this.SourceStream);
				audioPattern.CustomHeaderDetected += this.OnCustomHeaderDetected;
				audioPattern.FrameProcessing<PayloadFrameHeader>(cancellationToken);
			}
			else
			{
				var rtpReader = new ChunkReader(DateTimeProvider.GetCurrentDateTime());
				// Cancellation is checked only between calls to RtpPacketAcqure, so the loop exits
				// after the current packet returns.
				while (!cancellationToken.IsCancellationRequested)
				{
					var rtpRecievedBytes = rtpReader.RtpPacketAcqure();
					this.OnRtpPacketReceived(rtpRecievedBytes);
				}
			}
		}

		private void OnCustomHeaderDetected(CustomHeaderBase header, Basic.Data.ByteDataChunk chunk)
		{
			this.soundDepacketizer.ProcessChunk(chunk, this.StreamSession);
		}

		private void OnRtpPacketReceived(Basic.Data.ByteDataChunk chunk)
		{
			this.soundDepacketizer.ProcessChunk(chunk, this.StreamSession);
		}

		protected override string GetStreamPath()
		{
			// Fixed CGI path that requests the audio as a single-part HTTP response.
			return "/axis-cgi/audio/receive.cgi?httptype=singlepart";
		}
	}
}
