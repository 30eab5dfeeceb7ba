using System;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;

/// <summary>
/// What the store's reader gives of one server (GetSingleServerConfigFromStorageRequestProcessor): the store's
/// configuration cut to the server, for an attached server only.
/// </summary>
internal static class ServerConfigProviderExtensions
{
    public static SingleServerConfig GetSingleServerConfig(this IServerConfigProvider configProvider, Guid serverId)
    {
        if (configProvider.GetServerAttachmentStatus(serverId) != ServerAttachmentStatus.Attached)
            throw new ConfigStorageException("Данный сервер не привязан к ЕХК");
        return configProvider.GetConfig().CutToSingleServersConfig(serverId);
    }
}
