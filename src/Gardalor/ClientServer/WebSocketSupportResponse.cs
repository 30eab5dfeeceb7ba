namespace Gardalor.ClientServer
{
	/// <summary>
	/// The answer to "websocketsupport": whether the server takes requests over web sockets.
	/// </summary>
	public class WebSocketSupportResponse
	{
		public bool IsWebSocketSupported { get; set; }
	}
}
