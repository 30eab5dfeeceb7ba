using System;

/// <summary>
/// A raw request the server refuses to go on with (a request looping through the gateway).
/// </summary>
[Serializable]
public class ServerRequestException : Exception
{
	public ServerRequestException(string message)
		: base(message)
	{
	}
}
