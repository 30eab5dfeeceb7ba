/*
 * Creates client-side helpers on demand; every method returns a new object built from its
 * arguments, and the factory keeps no state of its own.
 */
using Gardalor;
using Gardalor.ConfigProviding;

internal class ClientServiceFactory : IService, IClientServiceFactory
{
	public IArchiveFramesReceiverFactory CreateFramesReceiverFactory(
		IArchiveIntervalsStorage archiveIntervalsStorage,
		IArchiveFramesReceiverFactory framesReceiverFactory)
	{
		return new FramesReceiverFactory(archiveIntervalsStorage, framesReceiverFactory);
	}

	public IVideowallConfigWatcher CreateVideowallConfigWatcher(Gardalor.AuthInfo authInfo,
		Gardalor.ClientServer.ServerUrls serverUrls)
	{
		return new VideowallConfigWatcher(authInfo, serverUrls);
	}

	public ISingleUserConfigProvider CreateSingleUserConfigProvider(Gardalor.ClientServer.ServerUrls serverUrls,
		AuthInfo authInfo)
	{
		// The hash cache and the config cache are made per call, so two providers created here
		// never share cached configuration; the ConfigProvider is wrapped by
		// CachedSingleUserConfigProvider, which also receives the URLs and credentials.
		var userConfigHashCache = new SingleUserConfigHashCache(HashProvider.Create());
		var userConfigCache = new SingleUserConfigCache();
		return new CachedSingleUserConfigProvider(new ConfigProvider(serverUrls, authInfo), userConfigHashCache, userConfigCache, serverUrls, authInfo);
	}
}
