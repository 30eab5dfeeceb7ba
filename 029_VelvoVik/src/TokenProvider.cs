/*
 * Builds a TokenHolder whose Hierarchy comes from a DoorTreeClient's LoadDoorTree, using the
 * settings captured at construction.
 */
using System.Threading.Tasks;
using VelvoVik.Settings;

internal class TokenProvider
{
	private readonly ZallerenGeneralSettings _settings;
	public TokenProvider(ZallerenGeneralSettings settings)
	{
		_settings = settings;
	}
	public async Task<TokenHolder> FetchTokenHolderAsync()
	{
		// Each call builds a fresh client, so no hierarchy is cached between calls.
		DoorTreeClient doorTreeClient = new DoorTreeClient(_settings);
		GroupHierarchy hierarchy = await doorTreeClient.LoadDoorTree();
		TokenHolder holder = new TokenHolder() { Hierarchy = hierarchy };
		return holder;
	}
}
