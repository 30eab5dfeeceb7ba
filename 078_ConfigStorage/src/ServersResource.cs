/*
 * Serves GET for servers. An empty ID returns every server in the config, each converted by
 * ServerRestMapper. A non-empty ID returns that one server, or not-found when GetServer finds
 * none.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.System;

internal class ServersResource : RestResourceBase
{
    private readonly Guid _serverId;
    private readonly ServerRestMapper _serverMapper;

    public ServersResource(Guid serverId, ServerRestMapper serverMapper)
    {
        _serverId = serverId;
        _serverMapper = serverMapper;
    }

    public override object Get(CommonConfig config)
    {
        if (_serverId == Guid.Empty)
        {
            return config.Servers.Select(server => _serverMapper.ToRestServer(config, server.Id)).ToList();
        }

        if (config.GetServer(_serverId) == null)
            throw new RestNotFoundException();

        return _serverMapper.ToRestServer(config, _serverId);
    }
}
