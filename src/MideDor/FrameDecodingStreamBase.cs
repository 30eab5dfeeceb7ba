/*
 * Receives MJPEG video over a camera connection that needs a second, authenticated TCP data
 * channel, kept alive by a background thread. TryConnect resets the packet counter and opens the
 * data channel on host:DataPort, which subclasses must set beforehand, then defers to the base
 * connect. Incoming packets are trimmed, reassembled by FrameSplitterInstance, cut at MJPEG frame
 * starts and pushed to FrameQueue. Disconnect ends the keep-alive thread through StopRequested and
 * closes DataStream before the base disconnect runs.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Text;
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
	public abstract class FrameDecodingStreamBase : CameraStreamBase6 {
		protected WorkerThread KeepAliveWorker;
		protected Stream DataStream;
		protected int DataPort;
		/// <summary>
		/// Volatile because Disconnect and ConnectDataChannel write it while the keep-alive thread
		/// reads it in its loop condition.
		/// </summary>
		protected volatile bool StopRequested;

		private int packetCount;

		public FrameDecodingStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {}

		protected override bool TryConnect(CancellationToken cancellationToken) {
			// Reset on each connect, so the first packet after a reconnect is again passed through
			// whole.
			packetCount = 0;
			ConnectDataChannel();
			return base.TryConnect(cancellationToken);
		}

		protected override void Disconnect() {
			try {
				if(KeepAliveWorker != null) {
					// Set before Stop so that the loop condition ends the keep-alive thread at its
					// next check.
					StopRequested = true;
					KeepAliveWorker.Stop();
				}
				if(DataStream != null) {
					DataStream.Close();
					DataStream = null;
				}
			} catch(Exception ) {
			}
			// Any error while stopping or closing is swallowed, so this base call always runs.
			base.Disconnect();
		}

		protected override void HandleVideoData(byte[] packet, bool isLastPacket) {
			// A null or empty packet discards any partly assembled frame in the splitter.
			if(packet == null || packet.Length == 0) {
				FrameSplitterInstance.Reset();
				return;
			}
			byte[] decryptedData;
			// Only the first packet after a connect is kept whole; every later packet loses its
			// first 4 bytes, so a 100-byte packet yields 96 bytes.
			if(packetCount > 0) {
				decryptedData = new byte[packet.Length - 4];
				Buffer.BlockCopy(packet, 4, decryptedData, 0, decryptedData.Length);
			} else {
				++packetCount;
				decryptedData = new byte[packet.Length];
				Buffer.BlockCopy(packet, 0, decryptedData, 0, decryptedData.Length);
			}
			// Append returns null until a complete unit is assembled. That unit may hold several
			// JPEG frames, so it is split at each MJPEG start marker, and each non-empty piece is
			// queued separately with the shared FrameTimestamp.
			byte[] data = FrameSplitterInstance.Append(decryptedData, isLastPacket);
			if(data != null) {
				List<byte[]> ds = FrameAccumulator.SplitAtMarkerBoundary(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MJpeg));
				foreach(byte[] tmpData in ds) {
					if(tmpData != null && tmpData.Length > 0) {
						FrameQueue.PushData(tmpData, 0, tmpData.Length, StreamId, ref FrameTimestamp);
					}
				}
			}
		}

		private void ConnectDataChannel() {
			TcpClient client = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
			client.Connect(host, DataPort);
			DataStream = client.GetStream();
			byte[] response = new Byte[1024];
			byte[] authRequest = Encoding.ASCII.GetBytes(BasicAuthEncoder.EncodeBasic(conParams.Login, conParams.Password));
			DataStream.Write(authRequest, 0, authRequest.Length);
			// Reads up to 9 bytes of the camera's reply to the Basic credentials before the
			// keep-alive thread starts.
			int bytesRead = DataStream.Read(response, 0, 9);
			// Cleared after the handshake so that a stop flag left by an earlier Disconnect does
			// not end the new loop at once.
			StopRequested = false;
			KeepAliveWorker = WorkerThread.Start(new ListenHandler(KeepAliveLoop));
		}

		private void KeepAliveLoop(ThreadContext context) {
			try {
				byte[] command = new byte[] {71, 69, 84, 84, 73, 77, 69, 83, 84, 65, 77, 80};
				byte[] response = new Byte[1024];
				int bytesRead = 0;
				CancellationToken token = context.Token;
				// Every 3000 ms the loop writes the fixed command and reads up to 32 reply bytes.
				// An I/O error, such as DataStream having been closed by Disconnect, lands in the
				// catch, is logged and ends the thread.
				while(!StopRequested && !token.IsCancellationRequested) {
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
