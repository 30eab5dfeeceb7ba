using CommonTools.Tools.SharedResource;
using VelvoVik.Settings;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Provides a <see cref="LiveEventHubClient"/> as a shared resource.
/// </summary>
internal class SettingsResourceFactory : IResourceFactory<LiveEventHubClient, ZallerenGeneralSettings>
{
    /// <summary>
    /// Asynchronously creates a <see cref="LiveEventHubClient"/> using the specified settings and cancellation token.
    /// </summary>
    /// <param name="settings">The general settings used to create the client.</param>
    /// <param name="cancellationToken">The cancellation token passed on to the client creation.</param>
    /// <returns>A <see cref="Task{LiveEventHubClient}"/> representing the asynchronous operation, containing the created <see cref="LiveEventHubClient"/> instance.</returns>
    public async Task<LiveEventHubClient> CreateResourceAsync(ZallerenGeneralSettings settings, CancellationToken cancellationToken)
    {
        // Creation is delegated entirely to the client, so the cancellation token only reaches its
        // setup; once the returned client exists, cancelling here has no effect. Each call builds
        // a new client from the given settings and reuses nothing.
        return await LiveEventHubClient.CreateAsync(settings, cancellationToken);
    }
}
