using System;
using System.Net;

/// <summary>
/// The kind of program a client connects with.
/// </summary>
public enum ClientType
{
	Unspecified,
	Desktop,
	ClientAdmin,
	Service,
	MobileClient,
	MacPlayer
}

/// <summary>
/// A client's connection to the server: where it comes from, how long it may stay silent, the client's id and
/// type, and the server it came through (Guid.Empty when it came straight here).
/// </summary>
public class ClientConnection
{
	public ClientConnection(IPEndPoint endPoint, int inactivityTimeout, Guid clientId, ClientType clientType, Guid viaServerId)
	{
		FromHost = endPoint == null ? null : endPoint.Address.ToString();
		FromPort = endPoint == null ? 0 : endPoint.Port;
		InactivityTimeout = inactivityTimeout;
		ClientId = clientId;
		ClientType = clientType;
		ViaServerId = viaServerId;
	}

	public string FromHost { get; private set; }

	public int FromPort { get; private set; }

	/// <summary>The client's computer as the network reaches it (the address it connected from).</summary>
	public string ComputerName
	{
		get { return FromHost; }
	}

	/// <summary>The client's name: its computer (the address it connected from).</summary>
	public string ClientName
	{
		get { return FromHost; }
	}

	/// <summary>The login of the user the client's request is answered for (null when none was authorised).</summary>
	public string UserName { get; set; }

	/// <summary>The client as a request's events name their initiator (SaveConfigRequestProcessor): ClientName.</summary>
	public string UserData
	{
		get { return ClientName; }
	}

	public int InactivityTimeout { get; private set; }

	public Guid ClientId { get; set; }

	public ClientType ClientType { get; set; }

	/// <summary>The management client the client came through (Guid.Empty when none).</summary>
	public Guid ManagementClientId { get; set; }

	public Guid ViaServerId { get; private set; }
}
