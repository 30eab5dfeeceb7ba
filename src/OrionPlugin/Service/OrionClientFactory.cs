namespace OrionPlugin.Service
{
    using OrionPlugin.Settings;

    using System.Threading;
    using System.Threading.Tasks;
    using CommonTools.Tools.SharedResource;

    /// <summary>
    /// Фабрика ресурсов для пула подключений к Orion Service
    /// </summary>
    internal class OrionClientFactory : IResourceFactory<OrionClient, OrionGeneralSettings>
    {
        /// <summary>
        /// Создает и подключается к сервису Orion
        /// </summary>
        /// <returns></returns>
        public async Task<OrionClient> CreateResourceAsync(OrionGeneralSettings connectionSettings, CancellationToken cancellationToken)
        {
            // Each pooled resource is a client that is already connected and logged in, so a
            // connect failure or cancellation surfaces here through the pool rather than on first
            // use.
            return await OrionClient.ConnectAsync(
                       connectionSettings.Address,
                       connectionSettings.Login,
                       connectionSettings.Password,
                       cancellationToken);
        }
    }
}
