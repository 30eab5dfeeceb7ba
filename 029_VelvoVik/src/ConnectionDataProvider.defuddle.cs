/*
 * Wraps a DoorTree, loaded by a DoorGroupClient built from the stored settings, in a
 * TokenContainer; each GetSessionAsync call creates a new client and loads the tree again.
 */
using System.Threading.Tasks;
using VelvoVik.Settings;

internal class TokenRetriever {
    private readonly ZallerenGeneralSettings _settings;

    public TokenRetriever(ZallerenGeneralSettings settings) {
        _settings = settings;
    }

    public async Task<TokenContainer> GetSessionAsync()
    {
        var doorGroupClient = new DoorGroupClient(_settings);
        return new TokenContainer {Session = await doorGroupClient.LoadDoorTree()};
    }
}

internal class TokenContainer
{
    public DoorTree Session { get; set; }
}
