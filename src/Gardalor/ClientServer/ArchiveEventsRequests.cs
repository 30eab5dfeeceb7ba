using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor.Archiving;

namespace Gardalor.ClientServer
{
	/// <summary>A client's search of one server's unified log (UnifiedLogEventsRequestProcessor answers it).</summary>
	[Serializable]
	[GardalorSerializable]
	public class UnifiedLogEventsRequest : ServerRequest
	{
		public UnifiedLogEventsRequest(string serverUrl, AuthInfo authInfo, FindUnifiedLogEventsOptions options)
			: base(serverUrl, authInfo)
		{
			Options = options;
		}

		public FindUnifiedLogEventsOptions Options { get; private set; }
	}

	/// <summary>A client's search of one server's special lists (SpecialEventsRequestProcessor answers it).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SpecialEventsRequest : ServerRequest
	{
		public SpecialEventsRequest(string serverUrl, AuthInfo authInfo, FindSpecialEventsOptions options)
			: base(serverUrl, authInfo)
		{
			Options = options;
		}

		public FindSpecialEventsOptions Options { get; private set; }
	}

	/// <summary>
	/// Runs one request against its server (ServerExecutor) and holds the server's answer: GetPrepRetVal sends the
	/// request on its first call and gives the answer's first object (null when there is none) on every call.
	/// A streamed answer (an info channel) is read object by object with ReadPacket instead, while IsAlive.
	/// </summary>
	public class CommandRequestExecutor : IDisposable
	{
		private static readonly BlockingCollection<CommandRequest> Commands = new BlockingCollection<CommandRequest>();
		private static Thread _commandsThread;

		private readonly ServerRequest _request;
		private bool _isExecuted;
		private object _answer;
		private HttpWebResponse _response;
		private Stream _answerStream;
		private volatile bool _isAlive = true;

		public CommandRequestExecutor(ServerRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			_request = request;
			// A request without an address (065's CrossCameraTrackingClient's start) goes to its channel's server in the
			// configuration, else to the server the client logged in to.
			if (string.IsNullOrEmpty(request.ServerUrl))
			{
				var config = RuntimeContext.Config;
				var bindings = config == null ? null : config.TryGetBindings(request.ChannelId);
				request.SetServerUrls(new ServerUrls(bindings != null && config.HasServer(bindings.ServerId)
					? config.GetServer(bindings.ServerId).GetServerUrl() : EndpointFormatter.LoginServerUri));
			}
		}

		/// <summary>False once the streamed answer has ended or the executor is disposed.</summary>
		public bool IsAlive
		{
			get { return _isAlive; }
		}

		public object GetPrepRetVal()
		{
			if (!_isExecuted)
			{
				try
				{
					_answer = ServerExecutor.Execute(_request);
				}
				catch (WebException ex) when (ex.Response == null)
				{
					// As RequestExecutor: the server was not reached (what 065's CrossCameraTrackingClient catches).
					throw new ServerConnectionException("Сервер " + _request.ServerUrl + " недоступен", ex);
				}
				_isExecuted = true;
			}
			return _answer;
		}

		/// <summary>
		/// The next object of the streamed answer: the first call sends the request and opens the answer. Null when
		/// the answer has ended (IsAlive is then false); a read that waits longer than the request's timeout throws.
		/// </summary>
		public object ReadPacket()
		{
			if (!_isAlive)
				return null;
			if (_answerStream == null)
			{
				var webRequest = (HttpWebRequest)WebRequest.Create(_request.ServerUrl.TrimEnd('/') + "/");
				webRequest.Method = "POST";
				webRequest.ContentType = "application/octet-stream";
				webRequest.Timeout = _request.TimeoutMs;
				webRequest.ReadWriteTimeout = _request.TimeoutMs;
				var body = BinarySerializer.Serialize(_request);
				using (var stream = webRequest.GetRequestStream())
					stream.Write(body, 0, body.Length);
				_response = (HttpWebResponse)webRequest.GetResponse();
				_answerStream = _response.GetResponseStream();
			}

			// An object of the answer starts with its first byte; none left means the server closed the answer.
			int first = _answerStream.ReadByte();
			if (first < 0)
			{
				_isAlive = false;
				return null;
			}
			var packet = BinarySerializer.Deserialize5(new PrefixedStream((byte)first, _answerStream));
			var serverError = packet as Exception;
			if (serverError != null)
				throw serverError;
			return packet;
		}

		/// <summary>Drops the answer held and closes a streamed answer.</summary>
		public void Dispose()
		{
			_answer = null;
			_isAlive = false;
			_answerStream?.Dispose();
			_response?.Close();
		}

		/// <summary>The first object of the request's answer (null when there is none).</summary>
		public static object Execute(ServerRequest request)
		{
			return ServerExecutor.Execute(request);
		}

		/// <summary>
		/// Queues a command to be sent after the ones queued before it, on a thread of its own; a command that fails is
		/// logged.
		/// </summary>
		public static void EnqueueCommand(CommandRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			lock (Commands)
			{
				if (_commandsThread == null)
				{
					_commandsThread = new Thread(SendCommands) { Name = "CommandRequestExecutor", IsBackground = true };
					_commandsThread.Start();
				}
			}
			Commands.Add(request);
		}

		/// <summary>
		/// How long a server's streamed answer may stay silent: a server under fast reservation is given up as much sooner
		/// as the reservation checks it (2 attempts instead of 10).
		/// </summary>
		public static int GetTimeout(bool useFastReservation)
		{
			return useFastReservation ? ServerRequest.DefaultTimeoutMs * 2 / 10 : ServerRequest.DefaultTimeoutMs;
		}

		private static void SendCommands()
		{
			foreach (var command in Commands.GetConsumingEnumerable())
			{
				try
				{
					CommandServerFacade.ExecuteCommand(command);
				}
				catch (Exception ex)
				{
					LoggerFactory.GetLogger("ClientServer").LogException(ex, "Команда " + command.GetType().Name + " к " + command.ServerUrl + " не выполнена");
				}
			}
		}

		/// <summary>A stream that gives one byte already read before the rest of another stream.</summary>
		private sealed class PrefixedStream : Stream
		{
			private readonly Stream _inner;
			private int _prefix;

			public PrefixedStream(byte prefix, Stream inner)
			{
				_prefix = prefix;
				_inner = inner;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				if (count == 0)
					return 0;
				if (_prefix >= 0)
				{
					buffer[offset] = (byte)_prefix;
					_prefix = -1;
					return 1;
				}
				return _inner.Read(buffer, offset, count);
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}
	}

	/// <summary>Builds servers' addresses as the client's requests name them, and keeps the server the client logged in to.</summary>
	public static class EndpointFormatter
	{
		/// <summary>The same form as SecServer.GetServerUrl: http://ip:port.</summary>
		public static string CreateServerUri(string ip, int port)
		{
			return $"http://{ip}:{port}";
		}

		public static Guid LoginServerId { get; set; }

		public static string LoginServerUri { get; set; }

		/// <summary>The client's address as the server it logged in to sees it.</summary>
		public static string ClientIp { get; set; }

		/// <summary>Finds a server by its id in the info channels' configuration (null when none has the id).</summary>
		public static Func<Guid, Gardalor.Config.SecServer> GetServerResolver()
		{
			return serverId => InfoChannel.Config?.GetServer(serverId);
		}
	}
}
