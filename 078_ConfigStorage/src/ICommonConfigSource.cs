using Gardalor.Config;

/// <summary>
/// The store's configuration as a reader gives it: what AuthorizationService checks users against, given by the
/// other version's store (IServerConfigProvider) and by the plug-in's (IConfigStorageReader) alike.
/// </summary>
internal interface ICommonConfigSource
{
	CommonConfig GetConfig();
}
