using MideDor.DevCon.Samsung.Cameras.SNC550.Video;
using System;

namespace CameraStreaming
{
	/// <summary>
	/// Represents an object of data about the header of current packet
	/// </summary>
	public class FrameCallbackInfo
	{
		/// <summary>
		/// Represents the callback what called after the end of packet header receiving 
		/// and need provide the size of the next frame
		/// </summary>
		public Action<byte[]> FrameHandler;

		/// <summary>
		/// Represents the type of the current packet
		/// </summary>
		public SdvgHeaderType HeaderType;

		/// <summary>
		/// Initializes a new instance of the class
		/// </summary>
		/// <param name="unwrapBinaryFrameSize">Delegate what called after the packet header receiving</param>
		/// <param name="currentPayloadTypePosition">Gets the type of the current packet </param>
		public FrameCallbackInfo(Action<byte[]> unwrapBinaryFrameSize, SdvgHeaderType currentPayloadTypePosition)
		{
			// The handler receives the header bytes once the header is fully read and is expected
			// to work out the next frame size.
			this.FrameHandler = unwrapBinaryFrameSize;
			// The header type is stored as given; the parameter name does not change that it holds
			// the packet type.
			this.HeaderType = currentPayloadTypePosition;
		}
	}
}
