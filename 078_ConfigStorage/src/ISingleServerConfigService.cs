using Gardalor;
using Gardalor.ConfigProviding;

/// <summary>
/// Declares a service that applies a single-server config source to the file store.
/// </summary>
internal interface ISingleServerConfigService : IService
{
    ISingleServerConfigReader SingleServerConfigReader { get; }

    void ApplySingleServerConfig(IConfigFileStore fileStore, ISingleServerConfigSource configSource);
}
