namespace Gardalor.Network
{
	/// <summary>
	/// The protocol a client reaches a server by.
	/// </summary>
	public enum NetworkProtocol
	{
		Http,
		Https,
		P2P,
		WebSocket,
		WebSocketSecure
	}
}
