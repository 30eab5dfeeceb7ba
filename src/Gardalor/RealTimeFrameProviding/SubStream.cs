using System;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.Util;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// One stream of a server-side camera service (StreamProviderBase): its own thread connects (Connect), receives
	/// until the stream breaks (ReceiveFrames), releases the connection (ShutdownStream) and tries again after a
	/// pause, until stopped. The frames it receives go out as the video or the sound stream type the service gave it.
	/// </summary>
	public abstract class SubStream
	{
		private const int ReconnectPauseMs = 1000;

		private readonly object _connectionLock = new object();
		private ThreadWrapper _thread;
		private volatile bool _stopRequested;
		private bool _connected;

		protected SubStream(ConnectionParameters conParams, SubStreamParameters subParams)
		{
			ConParams = conParams;
			SubParams = subParams;
		}

		public ConnectionParameters ConParams { get; }

		public SubStreamParameters SubParams { get; }

		/// <summary>The stream types the stream's video and its sound frames go out as.</summary>
		public ChannelStreamTypes VideoStreamType { get; set; }

		public ChannelStreamTypes SoundStreamType { get; set; }

		public event NewRawFrameEventHandler NewRawFrame;

		protected abstract bool Connect();

		protected abstract void ShutdownStream();

		protected abstract void ReceiveFrames();

		/// <summary>What the stream is connected to, for the log.</summary>
		protected abstract string GetFakeStreamName();

		protected void ProcessVideoFrame(Gardalor.Frames.Video.RawVideoFrame frame)
		{
			RaiseNewRawFrame(VideoStreamType, frame);
		}

		protected void ProcessAudioFrame(RawSoundFrame frame)
		{
			RaiseNewRawFrame(SoundStreamType, frame);
		}

		public void Start()
		{
			_stopRequested = false;
			_thread = ThreadWrapper.Run(Work, GetType().Name + " " + ConParams.Id);
		}

		/// <summary>
		/// Releases the connection, which ends a receive blocked on it, and waits for the thread a while.
		/// </summary>
		public void Stop()
		{
			_stopRequested = true;
			if (_thread == null)
				return;
			_thread.InterruptAndStop();
			ReleaseConnection();
			_thread.TryJoin(5000);
		}

		private void Work(ThreadArgs args)
		{
			while (!_stopRequested)
			{
				try
				{
					var connected = Connect();
					lock (_connectionLock)
						_connected = connected;
					if (connected && !_stopRequested)
						ReceiveFrames();
				}
				catch (OutOfMemoryException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (!_stopRequested)
						LoggerFactory.LogException(ex, "Ошибка при получении кадров: " + GetFakeStreamName());
				}
				finally
				{
					ReleaseConnection();
				}
				if (!_stopRequested)
					ThreadUtils.SleepSmart(ReconnectPauseMs);
			}
		}

		private void ReleaseConnection()
		{
			lock (_connectionLock)
			{
				if (!_connected)
					return;
				_connected = false;
				ShutdownStream();
			}
		}

		private void RaiseNewRawFrame(ChannelStreamTypes streamType, RawFrame frame)
		{
			var handler = NewRawFrame;
			if (handler != null)
				handler(this, new NewRawFrameEventArgs(streamType, frame));
		}
	}
}
