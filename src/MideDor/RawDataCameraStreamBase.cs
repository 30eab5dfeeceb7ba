/*
 * Connects a raw camera source to an authenticated TCP data channel on host:DataPort, which a
 * subclass must set before OpenStream runs. The base OpenStream proceeds only after the channel is
 * open and a keep-alive thread has started. Each video packet has a 4-byte header stripped before
 * it reaches VideoBuffer. ClearSources signals and stops the keep-alive thread, closes the stream,
 * and then clears the base sources.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Basic;
using Basic.PlugIns;
using Basic.Utils.Network;
using Basic.Text.Xml;
using Basic.Deprecated.Data.Storage;
using Basic.Deprecated.Trace;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Packing;

namespace MideDor {
	public abstract class RawDataCameraStreamBase : GenericCameraSource {
		protected WorkerThread KeepAliveWorker;
		protected Stream DataStream;
		protected int DataPort;
		/// <summary>
		/// Volatile because ClearSources sets it on one thread while KeepAliveLoop polls it on
		/// another.
		/// </summary>
		protected volatile bool StopRequested;

		public RawDataCameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {}

		protected override bool OpenStream(CancellationToken cancellationToken) {
			ConnectDataChannel();
			return base.OpenStream(cancellationToken);
		}

		protected override void OnVideoData(byte[] data, bool isLastPacket) {
			if(data == null || data.Length == 0) {
				return;
			}
			// Every packet, including the first, is read from offset 4, so a 64-byte packet gives
			// VideoBuffer 60 bytes.
			VideoBuffer.ProcessData(data, 4, data.Length - 4);
		}

		protected override void ClearSources() {
			try {
				if(KeepAliveWorker != null) {
					StopRequested = true;
					KeepAliveWorker.Stop();
					// The stream is closed only when a keep-alive worker exists, which is the case
					// once ConnectDataChannel has got past its handshake.
					if(DataStream != null) {
						DataStream.Close();
						DataStream = null;
					}
				}
			} catch(Exception ) {
			}
			// Reached even if stopping or closing throws, because those errors are swallowed.
			base.ClearSources();
		}

		private void ConnectDataChannel() {
			TcpClient client = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
			client.Connect(host, DataPort);
			DataStream = client.GetStream();
			byte[] response = new Byte[1024];
			byte[] authRequest = Encoding.ASCII.GetBytes(BasicAuthEncoder.EncodeBasic(conParams.Login, conParams.Password));
			DataStream.Write(authRequest, 0, authRequest.Length);
			int bytesRead = DataStream.Read(response, 0, 9);
			// Reset after the handshake so that a stop left over from a previous ClearSources
			// cannot end the new loop immediately.
			StopRequested = false;
			KeepAliveWorker = WorkerThread.Start(new ListenHandler(KeepAliveLoop));
		}

		private void KeepAliveLoop(ThreadContext context) {
			try {
				byte[] command = new byte[] {71, 69, 84, 84, 73, 77, 69, 83, 84, 65, 77, 80};
				byte[] response = new Byte[1024];
				int bytesRead = 0;
				CancellationToken token = context.Token;
				while(!StopRequested && !token.IsCancellationRequested) {
					// Sleeps 3000 ms, then writes the fixed command and reads up to 32 bytes. An
					// exception from a closed stream is logged by the catch and ends the thread.
					WorkerThread.SleepSafely(3000);
					DataStream.Write(command, 0, command.Length);
					bytesRead = DataStream.Read(response, 0, 32);
				}
			} catch(Exception ex) {
				Logger.LogError2(ex, "Error while sending keepalive");
			}
		}
	}
}
