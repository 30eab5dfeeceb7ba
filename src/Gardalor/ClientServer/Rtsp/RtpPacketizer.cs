/*
 * Turns converted media frames into RTP packets for one RTSP stream, picking a packetizer by
 * codec. H.264, HEVC and MJPEG share one video sequence counter, which each packetizer call
 * advances through a ref parameter, and take timestamps from an RtpClock, while G711U audio has
 * its own counter and timestamper. In forward mode the clock runs at the requested speed and is
 * fed each frame's own timestamp; otherwise it runs at speed 1 and is fed the current UTC time.
 * The constructor can resume the video counter just after a previous sequence number and start the
 * clock from a given timestamp.
 */
namespace Gardalor.ClientServer.Rtsp
{
	internal class RtpPacketizer
	{

		readonly Gardalor.IBytesMemoryManager _memoryManager;
		readonly IChannelRepository _channelRepository;
		readonly RtpClock _rtpClock;
		/// <summary>
		/// Chooses between the frame's timestamp and the current UTC time when the video timestamp
		/// is computed.
		/// </summary>
		readonly bool _isForward;

		/// <summary>
		/// The one counter for all video codecs, so switching codec mid-stream keeps the sequence
		/// continuous.
		/// </summary>
		ushort _videoSequenceNumber;
		ushort _audioSequenceNumber;

		readonly G711Timestamper _g711Timestamper =
			new G711Timestamper();

		public RtpPacketizer(
			Gardalor.IBytesMemoryManager memoryManager,
			RtspRequestParams requestParams,
			IChannelRepository channelRepository,
			uint? initialTimestamp,
			ushort? lastSequenceNumber
		)
		{
			_isForward = requestParams.IsForward;
			_memoryManager = memoryManager;
			_channelRepository = channelRepository;
			// Speed only affects the clock in forward mode; any other mode runs at speed 1.
			double clockSpeed =
				requestParams.IsForward ?
							requestParams.Speed :
							1;
			_rtpClock = new RtpClock(clockSpeed, initialTimestamp, 90000d);
			if (lastSequenceNumber.HasValue)
			{

				// The addition is done in int and then cast, so a last value of 65535 resumes at
				// 0. The audio counter is left at 0 here.
				_videoSequenceNumber =
					(ushort) (lastSequenceNumber.Value + 1);
			}
		}

		public ushort GetSequenceNumber(
			MediaTrack track
		)
		{

			// Any track that does not support G711U is treated as video, so it reports the shared
			// video counter.
			if (!track.SupportsFrameType(
				    Gardalor
					    .ClientServer
					    .Rtsp
					    .MediaSources
					    .RtpFrameTypes
					    .G711U
			    ))
			{

				return _videoSequenceNumber;
			}

			return _audioSequenceNumber;
		}

		public uint GetTimestamp(
			MediaTrack track
		)
		{

			if (!track.SupportsFrameType(
				    Gardalor
					    .ClientServer
					    .Rtsp
					    .MediaSources
					    .RtpFrameTypes
					    .G711U
			    ))
			{

				return _rtpClock
					.GetTimestamp();
			}

			return _g711Timestamper
				.GetTimestamp();
		}

		/// <summary>
		/// Returns null for a frame that matches none of the four checks; the checks run in order
		/// and the first match decides the packetizer.
		/// </summary>
		public Gardalor.ReferencedList<RtpPacket> TryPacketizeFrame(
			Gardalor.RealTimeFrameProviding.FrameRef convertedFrame)
		{
			if (Gardalor.RealTimeFrameProviding.RawFramesExtensions.IsH264(convertedFrame.FrameWrapper))
				return TryPacketizeH264(convertedFrame);

			if (Gardalor.RealTimeFrameProviding.RawFramesExtensions.IsHevc(convertedFrame.FrameWrapper))
				return TryPacketizeH265(convertedFrame);

			if (Gardalor.RealTimeFrameProviding.RawFramesExtensions.IsMjpeg(convertedFrame.FrameWrapper))
				return TryPacketizeMjpeg(convertedFrame);

			if (Gardalor.RealTimeFrameProviding.RawFramesExtensions.IsSoundFrame(convertedFrame.FrameWrapper))
				return TryPacketizeG711U(convertedFrame);

			return null;
		}

		private Gardalor.ReferencedList<RtpPacket>
			TryPacketizeH264(Gardalor.RealTimeFrameProviding.FrameRef frameRef)
		{

			Gardalor.RealTimeFrameProviding.RawFrameWrapper frameWrapper = frameRef.FrameWrapper;

			using (Gardalor.ReferencedList<Gardalor.IReferencedBytes> nalus =
			       BytesReferencer.SplitNalUnits(
					frameWrapper.Frame.UndecodedRefData, true))
			{

				// One timestamp is computed per frame, so every packet from every NAL unit of this
				// frame carries the same value.
				var rtpTimestamp = _isForward ? _rtpClock.ToRtpTimestamp(frameWrapper.TimeStamp) : _rtpClock.ToRtpTimestamp(System.DateTime.UtcNow);
				using (var packets = new Gardalor.ReferencedList<RtpPacket>())
				{
					// Only the last NAL unit gets hasMarket true: with three units, i = 2. With no
					// units the loop is skipped and an empty list is returned.
					int n = nalus.Count - 1;
					for (int i = 0; i < nalus.Count; i++)
					{
						var hasMarket = i == n;
						using (var packetsEnumerable =
						      NalFragmentPacketizer.PacketizeFragmented(_memoryManager, nalus[i], ref _videoSequenceNumber, rtpTimestamp, 1440,
							hasMarket)
						)
						{
							foreach (var packet in packetsEnumerable)
								packets.Add(packet);
						}
					}
					// The packets list is disposed when its using block ends, so the caller
					// receives the result of CreateReferencedListCopy rather than the list itself.
					return packets.CreateReferencedListCopy();
				}
			}
		}

		private Gardalor.ReferencedList<RtpPacket>
			TryPacketizeH265(Gardalor.RealTimeFrameProviding.FrameRef frameRef)
		{
			var rtpTimestamp = _isForward ? _rtpClock.ToRtpTimestamp(frameRef.FrameWrapper.TimeStamp) : _rtpClock.ToRtpTimestamp(System.DateTime.UtcNow);
			
			using (var nalus = BytesReferencer.SplitNalUnits(
				 frameRef.FrameWrapper.Frame.UndecodedRefData, true)
			)
			{
				using (var packets = new Gardalor.ReferencedList<RtpPacket>())
				{
					int n = nalus.Count - 1;
					for (int i = 0; i < nalus.Count; i++)
					{
						var hasMarket = i == n;

						using (var packetsEnumerable =
						      H264RtpPacketizer.Packetize(_memoryManager, nalus[i], ref _videoSequenceNumber,
							rtpTimestamp, hasMarket)
						)
						{
							foreach (var packet in packetsEnumerable)
								packets.Add(packet);
						}
					}
					
					return packets.CreateReferencedListCopy();
				}
			}
		}

		private Gardalor.ReferencedList<RtpPacket> TryPacketizeMjpeg(
			Gardalor.RealTimeFrameProviding.FrameRef frameRef)
		{
			Gardalor.RealTimeFrameProviding.RawFrameWrapper frameWrapper = frameRef.FrameWrapper;
			Gardalor.IReferencedBytes jpegData = frameWrapper.Frame.UndecodedRefData;

			// When MJPEG is not allowed the method returns null before any packet is built, so the
			// video counter does not move.
			if (!_channelRepository.AllowMjpeg)
			{
				return null;
			}

			var rtpTimestamp = _isForward ? _rtpClock.ToRtpTimestamp(frameWrapper.TimeStamp) : _rtpClock.ToRtpTimestamp(System.DateTime.UtcNow);
			
			using (var packets = new Gardalor.ReferencedList<RtpPacket>())
			{
				using (var packetsEnumerable =
				      MjpegFragmenter.Fragment(_memoryManager, jpegData, ref _videoSequenceNumber,
					rtpTimestamp, 255, 255, 1440)
				)
				{
					foreach (var packet in packetsEnumerable)
						packets.Add(packet);
				}

				return packets.CreateReferencedListCopy();
			}
		}

		private Gardalor.ReferencedList<RtpPacket> TryPacketizeG711U(
			Gardalor.RealTimeFrameProviding.FrameRef frameRef)
		{
			var audioData = frameRef.FrameWrapper.Frame.UndecodedRefData;

			// The audio timestamp comes from the data length through NextTimestamp, not from the
			// RtpClock, so neither speed nor wall time affects it.
			var rtpTimestamp = _g711Timestamper.NextTimestamp(audioData.Length);

			using (var packets = new Gardalor.ReferencedList<RtpPacket>())
			{
				// Audio packets advance only the audio counter, and the memory manager is not
				// passed here.
				using (var packetsEnumerable = SingleNalPacketizer.PacketizeChunks(audioData, ref _audioSequenceNumber, rtpTimestamp, 1440))
				{
					foreach (var packet in packetsEnumerable)
						packets.Add(packet);
				}

				return packets.CreateReferencedListCopy();
			}
		}
	}
}
