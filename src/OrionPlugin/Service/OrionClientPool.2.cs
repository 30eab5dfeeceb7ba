namespace OrionPlugin.Service
{
    using OrionPlugin.Settings;

    using CommonTools.Tools.SharedResource;

    /// <summary>
    /// Пул подключений к Orion Service
    /// </summary>
    internal class OrionClientPool : SharedResourceHolder<OrionClient, OrionGeneralSettings, OrionClientFactory>
    { }
}
