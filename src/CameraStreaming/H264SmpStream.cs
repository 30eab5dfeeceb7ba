namespace CameraStreaming
{
	using Gardalor.RealTimeFrameProviding;

	/// <summary>
	/// Represents an object for managing video substream.
	/// Supports standard H264 format
	/// </summary>
	public class H264SmpStream : StreamHelpers.RtspMotionStreamBase
	{
		private readonly SmpStreamReader streamReader;

		/// <summary>
		/// Initializes a new instance of the <see cref="H264SmpStream"/> class.
		/// </summary>
		/// <param name="connectionConfig">Information data about connections</param>
		/// <param name="streamConfig">Information data about stream and its parameters</param>
		public H264SmpStream(ConnectionParameters connectionConfig, SubStreamParameters streamConfig)
			: base(connectionConfig, streamConfig)
		{
			this.streamReader = new SmpStreamReader(connectionConfig, streamConfig);
		}

		/// <summary>
		/// Gets the url path for connecting
		/// </summary>
		/// <returns>The url path</returns>
		protected override string GetStreamPath()
		{
			// This fixed path always requests H.264, whatever encoding the record profile reports.
			return "/H264/media.smp";
		}

		protected override int GetStreamId()
		{
			// The stream id comes from the reader built with the same connection and stream
			// settings.
			return this.streamReader.GetStreamId();
		}
	}
}
