using System;
using System.IO;
using Gardalor.ClientServer.Push;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// Reads the objects a push link carries (RemotePushConnectionLogic's side sends them), one at a time: a frame
	/// comes back as a RawFrameWrapper made by the frame store, anything else as it is. A failed read breaks the
	/// stream (its error state), and each later read fails at once.
	/// </summary>
	public class FrameReader
	{
		private readonly Stream _stream;
		private readonly ResponseErrorState _errorState;
		private readonly FrameStore _frameStore;

		public FrameReader(Stream stream, ResponseErrorState errorState, FrameStore frameStore)
		{
			_stream = stream;
			_errorState = errorState;
			_frameStore = frameStore;
		}

		public object GetNextFrame()
		{
			_errorState.ThrowIfFailed();
			object item;
			try
			{
				item = BinarySerializer.Deserialize5(_stream);
			}
			catch (Exception ex)
			{
				_errorState.SetFailed(ex);
				throw;
			}
			var frame = item as RemotePushConnectionLogic.FrameData;
			if (frame == null)
				return item;
			return _frameStore.CreateFrame(frame.Format, frame.TimeStamp, frame.Data);
		}
	}
}
