/*
 * Declares a service that exposes a single-server config reader and applies a server config
 * context through file storage.
 */
using Gardalor;
using Gardalor.ConfigProviding;

internal interface ISingleServerConfigHost : IService
{
    ISingleServerConfigReader SingleServerConfigReader { get; }

    void ApplyServerConfig(IConfigFileStorage fileStorage, ServerConfigContext serverConfigContext);
}
