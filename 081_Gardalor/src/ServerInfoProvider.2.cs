/*
 * Builds ServerInfoEx objects on request and leaves all field filling to the injected
 * ServerInfoFiller. A null filler is rejected in the constructor.
 */
using System;
using Gardalor.ClientServer;

public class ServerInfoProvider : Gardalor.Archiving.NotificationTarget, IServerInfoProcessor
{
	private readonly ServerInfoFiller _serverInfoFiller;
	public ServerInfoProvider(ServerInfoFiller serverInfoFiller)
	{
		if (serverInfoFiller == null)
			throw new ArgumentNullException("serverInfoFiller");
		_serverInfoFiller = serverInfoFiller;
	}
	public ServerInfoEx CreateServerInfoForClient(string clientIp)
	{
		var serverinfo = new ServerInfoEx { ClientIp = clientIp };
		_serverInfoFiller.FillServerInfo(serverinfo);
		return serverinfo;
	}

	/// <summary>
	/// Returns a ServerInfoEx typed as ServerInfo, with ClientIp left unset.
	/// </summary>
	public ServerInfo CreateServerInfo()
	{
		var serverinfo = new ServerInfoEx();
		_serverInfoFiller.FillServerInfo(serverinfo);
		return serverinfo;
	}
}
