using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Queues;
using System.Threading;
using RtspMediaParameters = RtspUrlResolver;
using RtpPacket10 = RtpHeader;

namespace MideDor
{
	/// <summary>
	/// Поток передачи звука на устройство.
	/// </summary>
	internal class RtspSoundStream : RtspFrameProvider
	{
		/// <summary>
		/// The output sound buffer timeout
		/// </summary>
		private const int OutputSoundBufferTimeout = 8000;

		/// <summary>
		/// The dequeue timeout
		/// </summary>
		private const int DequeueTimeout = 10000;

		/// <summary>
		/// The media params
		/// </summary>
		private readonly RtspMediaParameters _mediaParameters;

		/// <summary>
		/// Последний момент, когда из сделана выборка звука
		/// </summary>
		private System.DateTime _lastSampleTime;

		/// <summary>
		/// The timestamp, используемый для отправки аудио
		/// </summary>
		private uint _timestamp;

		/// <summary>
		/// The SSRC, используемый для отправки аудио
		/// </summary>
		private uint _ssrc;

		/// <summary>
		/// The sequence number, used for sending the audio
		/// </summary>
		private ushort _sequenceNumber = 1;

		/// <summary>
		/// The output sound queue
		/// </summary>
		private readonly OutputSoundQueue _outputSoundQueue = new OutputSoundQueue(2);

		/// <summary>
		/// Initializes a new instance of the <see cref="RtspSoundStream"/> class.
		/// </summary>
		/// <param name="conParams">The connection parameters.</param>
		/// <param name="subParams">The substream parameters.</param>
		public RtspSoundStream(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
			this._mediaParameters = new RtspMediaParameters(conParams, subParams);
		}

		/// <summary>
		/// Creates the RTSP client.
		/// </summary>
		/// <param name="videoIdentifier">The video identifier.</param>
		protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings videoIdentifier)
		{
			return new RtspBackchannelSession(videoIdentifier, tcpClientFactory);
		}

		/// <summary>
		/// Gets the network stream type.
		/// </summary>
		protected override NetworkStreamType GetStreamType()
		{
			return NetworkStreamType.AudioOutput;
		}

		/// <summary>
		/// Gets the URL.
		/// </summary>
		/// <returns>The URL.</returns>
		protected override string GetMediaPath()
		{
			var url = this._mediaParameters.GetMediaPath();
			return url;
		}

		/// <summary>
		/// Gets the default port.
		/// </summary>
		protected override int GetTcpPort()
		{
			var port = this._mediaParameters.GetRtspPort();
			return port;
		}

		/// <summary>
		/// Добавляет фрейм в очередь отправки
		/// </summary>
		/// <param name="soundFrame">The sound frame.</param>
		protected override void PushSoundFrame(RawSoundFrame soundFrame)
		{
			this._outputSoundQueue.Enqueue(soundFrame);
		}

		/// <summary>
		/// Initializes the stream.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		protected override bool OpenStream(CancellationToken cancellationToken)
		{
			var initialized = base.OpenStream(cancellationToken);
			if (!initialized)
				return false;

			// The starting timestamp and SSRC are random for each initialised stream, as RTP
			// expects for a new source.
			this._timestamp = (uint)ThreadSafeRandom.GetRandom(0, int.MaxValue);
			this._ssrc = (uint)ThreadSafeRandom.GetRandom(0, int.MaxValue);
			return true;
		}

		/// <summary>
		/// Streams the queued sound data.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		protected override void PlaybackLoop(CancellationToken cancellationToken)
		{
			while (!this.isRunning && !cancellationToken.IsCancellationRequested)
			{
				// After 10 s with no frame, or when Dequeue returns null, the loop ends and
				// sending stops.
				var soundFrame = this._outputSoundQueue.Dequeue(DequeueTimeout);
				if (soundFrame == null)
					break;

				this.SendSound(soundFrame);
			}
		}

		/// <summary>
		/// Отправляет аудио на сервер.
		/// </summary>
		/// <param name="p">Объект представления звукового фрейма.</param>
		private void SendSound(RawSoundFrame p)
		{
			uint timeStamp = this.GenerateTimestamp();
			var payloadType = (byte)transport.CurrentStreamInfo.OutputAudioPayloadType;
			var rtpHeader = new RtpPacket10
			{
				PayloadType = payloadType,                     //Тип полезных данных
				SequenceNumber = this._sequenceNumber++,        //Порядковый номер
				Marker = false,         //Маркер
				Ssrc = _ssrc,             //SSRC идентификатор
				Timestamp = timeStamp           //Метка времени
			};

			int backchannelNumber;

			// An unparsable channel id falls back to interleaved channel 0.
			if (!int.TryParse(transport.CurrentStreamInfo.ControlRtpChannel, out backchannelNumber))
				backchannelNumber = 0;

			var byteStreamEx = rtpHeader.BuildPacket(memoryManager, (byte)backchannelNumber, p.UndecodedRefData);

			transport.AudioStream.Write(byteStreamEx.Buffer, byteStreamEx.Offset, byteStreamEx.Length);
		}

		/// <summary>
		/// Generates the timestamp.
		/// </summary>
		private uint GenerateTimestamp()
		{
			var utcNow = System.DateTime.UtcNow;
			if (this._lastSampleTime == default(System.DateTime))
				this._lastSampleTime = utcNow;

			var diff = (utcNow - this._lastSampleTime).TotalSeconds;
			this._lastSampleTime = utcNow;
			// Advances by the wall-clock time since the last frame at 8000 ticks per second. For
			// example, 20 ms adds 160. The first frame adds 0, and the uint addition wraps on
			// overflow.
			this._timestamp = this._timestamp + (uint)(diff * 8000);

			return this._timestamp;
		}
	}
}
