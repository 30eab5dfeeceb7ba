/*
 * Produces a hash of a user's configuration, keyed by configuration id and user id, and caches it
 * through a SingleUserConfigHashCache rooted at the application data path. A request first reads
 * the single-server config for its id and returns a cached hash when one exists. Otherwise it
 * fetches the user's config from the storage service, blanks its revision fields, hashes it and
 * saves the hash. A per-user SemaphoreSlim makes concurrent calls for the same user run one at a
 * time, while different users proceed in parallel. Cached hashes are dropped only after
 * RefreshConfigHash has hooked ClearCache to config-change events.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigHash;
using Gardalor.ConfigProviding;

class SingleUserConfigHashProvider : IService, ISingleUserConfigHashService
{
    private readonly IConfigServiceHost _configService;
    private readonly SingleUserConfigHashCache _singleUserConfigHashCache;
    /// <summary>
    /// Holds one semaphore per user id, created on first use. Entries are not removed.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, SemaphoreSlim> _userSemaphores;
    private readonly ICommonConfigController _commonConfigController;

    public SingleUserConfigHashProvider(
        IConfigServiceHost serverProvidingService, 
        ICommonConfigController commonConfigController)
    {
        _configService = serverProvidingService;
        _userSemaphores = new ConcurrentDictionary<Guid, SemaphoreSlim>();
        _singleUserConfigHashCache = new SingleUserConfigHashCache(AppDataLocator.GetAppDataPath());
        _commonConfigController = commonConfigController;
    }
    
    public SingleUserConfigHash GetSingleUserConfigHashAsync(User user, string serverUrl)
    {
        // With initial and maximum count 1, the semaphore acts as a per-user lock. It is released
        // in the finally, even when an exception is thrown.
        var semaphore = _userSemaphores.GetOrAdd(user.Id, x => new SemaphoreSlim(1, 1));
        semaphore.Wait();
        try
        {
            // Throws a storage error if no single-server config exists.
            var singleServerConfig = _configService.SingleServerConfigReader.TryGetSingleServerConfig()?.Config;
            if (singleServerConfig == null)
            {
                throw new ConfigStorageException("SynchronizedSingleUserConfigHashProvider: не удалось получить односерверную конфигурацию.");
            }
            var configId = singleServerConfig.Id;
            var singleUserConfigHashFromCache = _singleUserConfigHashCache.GetConfigHash(configId, user.Id);
            // Both null and empty cache results count as a miss and lead to a fresh computation.
            if (!String.IsNullOrEmpty(singleUserConfigHashFromCache))
            {
                return new SingleUserConfigHash { HashString = singleUserConfigHashFromCache, ConfigId = configId, UserId = user.Id };
            }
            var authInfo = user.GetAuthInfo();
            // Fetches the config with the user's own auth info, so the hash reflects what that
            // user receives.
            var config = _configService.ConfigStorageService.GetSingleUserConfig(authInfo, serverUrl, _configService.SingleServerConfigReader.TryGetServerId());
            if (config == null)
            {
                throw new ConfigStorageException("SynchronizedSingleUserConfigHashProvider: не удалось получить односерверную конфигурацию.");
            }
            // Revision fields are cleared before hashing, so two copies of the same content give
            // the same hash whatever their revision.
            config = PrepareConfigToComputeHash(config);
            var singleUserConfigHash = config.GetCommonConfigHash();
            _singleUserConfigHashCache.SaveConfigHash(singleUserConfigHash, config.Id, user.Id);
            return new SingleUserConfigHash {HashString = singleUserConfigHash, ConfigId = config.Id, UserId = user.Id};                
        }        
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Each call adds another ClearCache subscription to CommonConfigChanging, so the cache is
    /// cleared once per subscription on every change.
    /// </summary>
    public void RefreshConfigHash()
    {
        _commonConfigController.CommonConfigChanging += ClearCache;
    }

    private void ClearCache(CommonConfigChangingEventArgs args)
    {
        _singleUserConfigHashCache.ClearCache();
    }

    /// <summary>
    /// Changes the passed config in place and returns the same instance: both revision ids become
    /// Guid.Empty, the revision number 0 and the timestamp DateTime.MinValue.
    /// </summary>
    private CommonConfig PrepareConfigToComputeHash(CommonConfig commonConfig)
    {
        commonConfig.PrevRevId = Guid.Empty;
        commonConfig.RevId = Guid.Empty;
        commonConfig.RevNum = 0;
        commonConfig.TimeStamp = DateTime.MinValue;
        return commonConfig;
    }
}
