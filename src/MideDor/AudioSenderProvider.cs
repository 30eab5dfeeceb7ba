/*
 * Sends outgoing G.711 μ-law audio to the device as the body of one long HTTP POST to
 * /live/audiocomm.cgi. ConnectToDevice clears queued sound, opens a TCP connection to the camera's
 * HTTP port with 80 passed as the default, and writes the request headers. After that,
 * QueueSoundFrame fills the queue and SendQueuedAudio drains it, writing each frame's undecoded
 * bytes straight to the stream.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Gardalor.Frames.Sound.G711;
using Gardalor.RealTimeFrameProviding;

using GardalorNativeP;

using Basic.Net;
using Basic.Queues;

using BaseDataAdapter;
using DeviceBase;

using RussianLanguage;

using Gardalor.ApplicationRunning;
using Gardalor;

using Gardalor.IpDevices.RS485Management;

using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Audio.G711;
using Gardalor.Frames.Sound;

namespace Midedor
{
	public class AudioSenderProvider
		: BaseStreamProvider
	{
		private const int TimeoutInSeconds = 130;

		private Stream audioStream;

		private TcpClient tcpClient;

		private readonly OutputSoundQueue soundQueue = new OutputSoundQueue( 16 );

		public AudioSenderProvider( ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternative )
			: base( conParams, subParams )
		{
		}

		protected override void QueueSoundFrame( RawSoundFrame b )
		{
			soundQueue.Enqueue( b );
		}

		protected override bool ConnectToDevice()
		{
			SetDefaultPort( 80 );

			soundQueue.Clear();

			tcpClient = SocketFactory.CreateTcpClient( conParams.IsNarrow, conParams.IsIpv6Enabled );

			tcpClient.Connect( cameraHost, cameraHttpPort );

			audioStream = tcpClient.GetStream();

			byte[] buf = Encoding.UTF8.GetBytes( BuildRequest() );

			audioStream.Write( buf, 0, buf.Length );

			return true;
		}

		protected override void CloseConnection()
		{
			SocketDisposer.DisposeClient( tcpClient );
		}

		protected override void SendQueuedAudio()
		{
			BackoffTimer sharedTimer = new BackoffTimer( TimeoutInSeconds );

			// The loop has no exit of its own; it ends only when a call inside it throws.
			while ( true )
			{
				sharedTimer.Tick();

				// Passes 1000 as the wait. Anything that is not a RawG711UFrame becomes null and
				// is skipped.
				RawG711UFrame frame = soundQueue.Dequeue( 1000 ) as RawG711UFrame;
				if ( frame != null )
				{
					audioStream.Write( frame.UndecodedRefData.Buffer, frame.UndecodedRefData.Offset, frame.UndecodedRefData.Length );
				}
			}
		}

		private string BuildRequest()
		{
			// Content-Length is int.MaxValue, so the declared body never runs out while frames
			// keep being appended; Host carries the camera host.
			string s = ( "POST /live/audiocomm.cgi HTTP/1.1\r\n"
				+ "Cache-Control: no_cache, must-revalidate\r\n"
				+ "Connection: close\r\n"
				+ "Pragma: no_cache\r\n"
				+ "Content-Type: audio/MP4U\r\n"
				+ "Expires: -1\r\n"
				+ "User-Agent: Ipcms/1.0\r\n"
				+ "Content-Length: 2147483647\r\n"
				+ "Host: {0}\r\n"
				+ "\r\n" ).F( cameraHost );
			return s;
		}
	}
}
