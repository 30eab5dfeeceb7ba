using System;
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
	/// </summary>
	public class CommandRequestExecutor : IDisposable
	{
		private readonly ServerRequest _request;
		private bool _isExecuted;
		private object _answer;

		public CommandRequestExecutor(ServerRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			_request = request;
		}

		public object GetPrepRetVal()
		{
			if (!_isExecuted)
			{
				_answer = ServerExecutor.Execute(_request);
				_isExecuted = true;
			}
			return _answer;
		}

		/// <summary>Drops the answer held.</summary>
		public void Dispose()
		{
			_answer = null;
		}
	}

	/// <summary>Builds servers' addresses as the client's requests name them.</summary>
	public static class EndpointFormatter
	{
		/// <summary>The same form as SecServer.GetServerUrl: http://ip:port.</summary>
		public static string GetServerUri(string ip, int port)
		{
			return $"http://{ip}:{port}";
		}
	}
}
