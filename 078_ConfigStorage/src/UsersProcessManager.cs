using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;

/// <summary>
/// Checks a configuration a REST request changed before it is saved: every user in a group of the configuration,
/// user and group names unique, every channel bound to a server of the configuration. Each fault found is handed to
/// the error handler (as a localization key or text).
/// </summary>
internal class UsersProcessManager
{
    private readonly CommonConfig _config;
    private readonly ConfigChannelBinder _channelBinder;
    private Action<string> _errorHandler = error => { };

    public UsersProcessManager(CommonConfig config, UserGroup executingGroup, DisabledFeaturesInfo disabledFeaturesInfo, ConfigChannelBinder channelBinder)
    {
        _config = config;
        _channelBinder = channelBinder;
    }

    public void SetErrorHandler(Action<string> errorHandler)
    {
        _errorHandler = errorHandler;
    }

    public void CheckDataConsistency()
    {
        foreach (var user in _config.Users.Where(u => u.Group == null || _config.GetGroupById(u.Group.Id) == null))
            _errorHandler($"User {user.Name} is not in a group of the configuration");
        foreach (var name in Duplicates(_config.Users.Select(u => u.Name)))
            _errorHandler($"There are several users named {name}");
        foreach (var name in Duplicates(_config.UserGroups.Select(g => g.Name)))
            _errorHandler($"There are several groups named {name}");
        foreach (var channel in _channelBinder.FindUnboundChannels(_config))
            _errorHandler($"Channel {channel.Name} is not bound to a server of the configuration");
    }

    private static IEnumerable<string> Duplicates(IEnumerable<string> names)
    {
        return names.Where(name => name != null).GroupBy(name => name, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() > 1).Select(group => group.Key);
    }
}

/// <summary>The channels' bindings to the configuration's servers.</summary>
internal class ConfigChannelBinder
{
    /// <summary>The channels whose bindings are missing or name a server the configuration does not hold.</summary>
    public IEnumerable<SecChannel> FindUnboundChannels(CommonConfig config)
    {
        return config.ChannelsConfig.SecChannels.Where(channel =>
        {
            ChannelBindings bindings;
            return !config.ChannelsBindings.TryGetValue(channel.Id, out bindings) || config.GetServer(bindings.ServerId) == null;
        }).ToList();
    }
}
