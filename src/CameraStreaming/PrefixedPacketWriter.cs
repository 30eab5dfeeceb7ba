namespace CameraStreaming
{
	/// <summary>
	/// Represents a packet writer that skips the four-byte prefix of each sample
	/// </summary>
	public class PrefixedPacketWriter : PacketWriterBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PrefixedPacketWriter"/> class.
		/// </summary>
		/// <param name="connectionConfig">Information about connections</param>
		/// <param name="streamConfig">Information about the stream with its parameters</param>
		public PrefixedPacketWriter(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionConfig, Gardalor.RealTimeFrameProviding.SubStreamParameters streamConfig)
			: base(connectionConfig, streamConfig)
		{
		}

		protected override void WriteSample(Basic.Data.ByteDataChunk frame, bool isKeyFrame, double timeInSeconds)
		{
			if (frame == null)
			{
				// A null frame is passed on unchanged so the base writer still sees the timing and
				// key-frame flag.
				base.WriteSample(null, isKeyFrame, timeInSeconds);
				return;
			}
				
			// Skips the four-byte prefix in place; a frame shorter than four bytes would get a
			// negative count.
			frame.BeginOffset = frame.BeginOffset + 4;
			frame.Length = frame.Length - 4;

			base.WriteSample(frame, isKeyFrame, timeInSeconds);
		}
	}
}
