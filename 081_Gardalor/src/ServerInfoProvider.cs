/*
 * Builds a fresh ServerInfoEx per call and has ServerInfoFiller populate it. One variant also
 * records the caller's IP; the other returns the result typed as ServerInfo.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;

public class ServerInfoProvider : _1K4U3bVkUSzG1bk7XAndGxkPATA
{
	private readonly ServerInfoFiller _serverInfoFiller;

	public ServerInfoProvider(ServerInfoFiller serverInfoFiller)
	{
		if (serverInfoFiller == null)
		{
			throw new ArgumentNullException("serverInfoFiller");
		}
		_serverInfoFiller = serverInfoFiller;
	}

	public ServerInfoEx _rkSzbzPhupSfGnMhC9dKukThHkV(string clientIp)
	{
		ServerInfoEx serverInfoEx = new ServerInfoEx
		{
			ClientIp = clientIp
		};
		_serverInfoFiller.Fill(serverInfoEx);
		return serverInfoEx;
	}

	public ServerInfo _kqjNtzebDnUuje7MioSfNujh9nf()
	{
		// No ClientIp is set here, so it keeps its default.
		ServerInfoEx serverInfoEx = new ServerInfoEx();
		_serverInfoFiller.Fill(serverInfoEx);
		return serverInfoEx;
	}
}
