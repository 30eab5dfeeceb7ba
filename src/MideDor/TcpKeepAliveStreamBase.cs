using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Basic;
using Basic.Deprecated;
using Basic.PlugIns;
using Basic.Utils.Network;
using Basic.Text.Xml;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Packing;

namespace MideDor {
	/// <summary>
	/// Opens the data channel before the base connection and drives a keep-alive thread; the data
	/// stream is shared through SubStreamExchangePlace under channelId so sub-streams use one
	/// socket.
	/// </summary>
	public abstract class TcpKeepAliveStreamBase : H264CameraSource2 {
		protected WorkerThread KeepAliveWorker;
		protected Stream DataStream;
		protected int DataPort;
		protected volatile bool StopRequested;

		public TcpKeepAliveStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {}

		/// <summary>
		/// The data channel must be up before the base connection runs, since the keep-alive worker
		/// starts inside ConnectDataChannel.
		/// </summary>
		protected override bool OpenStream(CancellationToken cancellationToken) {
			ConnectDataChannel();
			return base.OpenStream(cancellationToken);
		}

		protected override void ClearSources() {
			if(KeepAliveWorker != null) {
				LockedStream3 lockedStream = SubStreamExchangePlace<Guid, LockedStream3>.GetItem(channelId);
				if(lockedStream != null) {
					// The socket is closed under the same lock the keep-alive loop holds while
					// writing and reading, so the loop never uses a half-closed stream.
					lock(lockedStream.SyncLock) {
						lockedStream.BaseStream.Close();
						lockedStream.BaseStream = null;
						StopRequested = true;
					}
				}
				KeepAliveWorker.Stop();
				if(DataStream != null)
					DataStream.Close();
			}
			// Removal runs even when no worker was started, so a stale entry cannot be picked up
			// by the next connection with the same channelId.
			SubStreamExchangePlace<Guid, LockedStream3>.RemoveIfExists(channelId);
			base.ClearSources();
		}

		private void ConnectDataChannel() {
			TcpClient client = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
			try {
				client.Connect(host, DataPort);
				DataStream = client.GetStream();
				byte[] response = new Byte[1024];
				byte[] authRequest = Encoding.ASCII.GetBytes(BasicAuthEncoder.EncodeBasic(conParams.Login, conParams.Password));
				DataStream.Write(authRequest, 0, authRequest.Length);
				// Reads up to 9 bytes of the auth reply; the content is not checked, so a rejected
				// login shows up only later.
				int bytesRead = DataStream.Read(response, 0, 9);
			} catch {
				client.Close();
				throw;
			}
			// AddIfNotExists keeps the first stream registered for this channelId; a later
			// connect with the same key does not replace it.
			SubStreamExchangePlace<Guid, LockedStream3>.AddIfNotExists(channelId, new LockedStream3(DataStream));
			StopRequested = false;
			KeepAliveWorker = WorkerThread.Start(new ListenHandler(KeepAliveLoop));
		}

		private void KeepAliveLoop(ThreadContext context) {
			try {
				byte[] command = new byte[] {71, 69, 84, 84, 73, 77, 69, 83, 84, 65, 77, 80};
				byte[] response = new Byte[1024];
				int bytesRead = 0;
				CancellationToken token = context.Token;
				// Stops on either StopRequested or the worker token; any stream error ends the
				// loop after logging, with no retry.
				while(!StopRequested && !token.IsCancellationRequested) {
					// A command is sent every 3000 ms, after the first wait, not at start.
					WorkerThread.SleepSafely(3000);
					LockedStream3 lockedStream = SubStreamExchangePlace<Guid, LockedStream3>.GetItem(channelId);
					if(lockedStream != null) {
						lock(lockedStream.SyncLock) {
							lockedStream.BaseStream.Write(command, 0, command.Length);
							// Reads up to 32 bytes of the reply to keep the socket drained; the
							// reply is not inspected.
							bytesRead = lockedStream.BaseStream.Read(response, 0, 32);
						}
					}
				}
			} catch(Exception ex) {
				Logger.LogError2(ex, "Error while sending keepalive");
			}
		}
	}
}
