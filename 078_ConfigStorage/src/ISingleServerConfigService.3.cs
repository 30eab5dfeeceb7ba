/*
 * Service exposing a reader and a writer for single-server config, whose Initialize takes a config
 * store and a handler.
 */
using Gardalor;
using Gardalor.ConfigProviding;
using Gardalor.Config;

internal interface ISingleServerConfigService : IService
{
    ISingleServerConfigReader SingleServerConfigReader
    {
        get;
    }
    ISingleServerConfigWriter SingleServerConfigWriter
    {
        get;
    }
    void Initialize(IConfigStore configStore, ISingleServerConfigHandler handler);
}
