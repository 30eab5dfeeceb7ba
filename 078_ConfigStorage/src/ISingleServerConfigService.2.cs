/// <summary>
/// Service that exposes a reader and a writer for single-server configs and is set up through
/// Register with a provider and a handler.
/// </summary>
internal interface ISingleServerConfigService:Gardalor.IService
{
	Gardalor.ConfigProviding.ISingleServerConfigReader SingleServerConfigReader { get; }
	Gardalor.ConfigProviding.ISingleServerConfigWriter SingleServerConfigWriter { get; }

	void Register(IConfigProvider configObjectsValidator, IServerConfigHandler clientController);
}
