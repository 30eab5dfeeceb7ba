/*
 * Builds each LiveEventClient by awaiting LiveEventClient.CreateAsync with the given settings and
 * cancellation token, and returns that client unchanged.
 */
using CommonTools.Tools.SharedResource;
using VelvoVik.Settings;
using System.Threading;
using System.Threading.Tasks;

internal class ZallerenClientFactory : IResourceFactory<LiveEventClient, ZallerenGeneralSettings>
{
	public async Task<LiveEventClient> CreateResourceAsync(ZallerenGeneralSettings settings, CancellationToken cancellationToken)
	{
		return await LiveEventClient.CreateAsync(settings, cancellationToken);
	}
}
