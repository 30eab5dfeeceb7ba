using System;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer.Push
{
	/// <summary>
	/// One TCP connection to the push server, carrying serialized objects both ways: the agent's command lines and
	/// requests come in, the channel id, the connection kind, credentials, the channel definition and the frames go
	/// out. The server answers the channel id, credentials and definition with true (accepted) or false. A frame goes
	/// as its coding, time and bytes. Connect may be called again after Stop.
	/// </summary>
	public class RemotePushConnectionLogic
	{
		private readonly object _syncRoot = new object();
		private TcpClient _client;
		private NetworkStream _stream;

		public void Connect(string address, int port)
		{
			Stop();
			var client = new TcpClient();
			client.Connect(address, port);
			lock (_syncRoot)
			{
				_client = client;
				_stream = client.GetStream();
			}
		}

		public void SendChannelId(Guid channelId)
		{
			SendObject(channelId);
		}

		public void SetFrameFormat(ConnectionState state)
		{
			SendObject(state);
		}

		public void SendAuth(string login, string password)
		{
			SendObject(login);
			SendObject(password);
		}

		/// <summary>
		/// The server's answer to what was sent last: true when it accepted it.
		/// </summary>
		public bool GetResponse()
		{
			var response = Receive();
			return response is bool && (bool)response;
		}

		public object Receive()
		{
			return BinarySerializer.Deserialize5(GetStream());
		}

		public void SendObject(object obj)
		{
			var frame = obj as RawFrameWrapper;
			BinarySerializer.Serialize(GetStream(), frame != null ? new FrameData(frame) : obj);
		}

		public void Stop()
		{
			lock (_syncRoot)
			{
				if (_client != null)
					_client.Close();
				_client = null;
				_stream = null;
			}
		}

		private NetworkStream GetStream()
		{
			lock (_syncRoot)
			{
				if (_stream == null)
					throw new InvalidOperationException("Нет соединения с push-сервером.");
				return _stream;
			}
		}

		[Serializable]
		[GardalorSerializable]
		internal sealed class FrameData
		{
			public readonly FrameEncodingFormats Format;
			public readonly DateTime TimeStamp;
			public readonly byte[] Data;

			public FrameData(RawFrameWrapper frame)
			{
				Format = frame.EncodingFormat;
				TimeStamp = frame.TimeStamp;
				var bytes = frame.UndecodedRefData;
				Data = new byte[bytes.Length];
				Buffer.BlockCopy(bytes.Buffer, bytes.Offset, Data, 0, bytes.Length);
			}
		}
	}
}
