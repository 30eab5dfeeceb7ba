/*
 * Wraps another single-user config provider and serves the full config from a local cache whenever
 * the server's current hash matches the cached hash; otherwise it fetches the config and refreshes
 * the cache. The hash, plan and videowall calls pass straight through to the wrapped provider.
 * GetSingleUserConfig serializes callers with a named system semaphore built from the local server
 * URL's host and port, so cache reads and writes for one server run one at a time. The current
 * user's password hash is blanked before the config is cached and is filled in again from the auth
 * info on save and on load.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigHash;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer.Videowall;
using Gardalor.Util;
using Localization.Strings;

public class CachedSingleUserConfigProvider : ISingleUserConfigProvider
{
    readonly ISingleUserConfigCache _singleUserConfigCache;
    readonly ISingleUserConfigProvider _singleUserConfigProvider;
    private readonly ISingleUserConfigHashCache _singleUserConfigHashCache;
    private readonly ServerUrls _serverUrls;
    private readonly AuthInfo _authInfo;

    public CachedSingleUserConfigProvider(ISingleUserConfigProvider singleUserConfigProvider,
        ISingleUserConfigHashCache singleUserConfigHashCache, ISingleUserConfigCache singleUserConfigCache,
        ServerUrls serverUrls, AuthInfo authInfo)
    {
        _singleUserConfigCache = singleUserConfigCache;
        _singleUserConfigProvider = singleUserConfigProvider;
        _singleUserConfigHashCache = singleUserConfigHashCache;
        _serverUrls = serverUrls;
        _authInfo = authInfo;
    }

    public SingleUserConfigHash GetSingleUserConfigHash()
    {
        return _singleUserConfigProvider.GetSingleUserConfigHash();
    }

    public CommonConfig GetSingleUserConfig(ClientsConfigPriority priority = ClientsConfigPriority.PriorityToServer)
    {
        string text = GetSemaphoreName(_serverUrls.LocalUrl);
        // Initial and maximum count of 1 make the named semaphore a machine-wide lock; each call
        // opens or creates it by name and disposes only its own handle.
        var semaphore = new Semaphore(1, 1, text);
        semaphore.WaitOne();
        try
        {

            return GetSingleUserConfigInternal(priority);
        }
        catch (Exception)
        {
            // Every failure, including a throw from the fallback fetch inside the internal method,
            // reaches callers as this exception with a localized message and without the original
            // as inner exception.
            throw new ConfigProviderException(Strings.ConfigStorage.Errors.ErrorGetConfig);
        }
        finally
        {
            semaphore.Release();
            semaphore.Dispose();
        }
    }

    public void SaveVideowallConfig(VideowallConfig newVideowallConfig)
    {
        _singleUserConfigProvider.SaveVideowallConfig(newVideowallConfig);
    }

    public byte[] GetPlan(Guid planId)
    {
        return _singleUserConfigProvider.GetPlan(planId);
    }

    public System.Collections.Generic.List<Guid> GetNonExistedPlans(System.Collections.Generic.List<Guid> checkedPlanIds)
    {
        return _singleUserConfigProvider.GetNonExistedPlans(checkedPlanIds);
    }

    public VideowallConfig GetVideowallConfig()
    {
        return _singleUserConfigProvider.GetVideowallConfig();
    }

    private CommonConfig GetSingleUserConfigInternal(ClientsConfigPriority priority)
    {
        CommonConfig singleUserConfig = null;
        try
        {
            var configHash = GetSingleUserConfigHash();
            // A null from the hash cache throws here and lands in the catch, which then fetches
            // the config directly, so a missing cache entry still yields a result.
            if (_singleUserConfigHashCache.GetConfigHash(configHash.ConfigId, configHash.UserId).Equals(configHash.HashString))
            {
                singleUserConfig = GetConfigFromCache(configHash.ConfigId, configHash.UserId);
                return singleUserConfig;
            }
            singleUserConfig = _singleUserConfigProvider.GetSingleUserConfig(priority);
            // The config is stored before its hash; if saving either throws, the catch
            // below keeps the config already fetched.
            SaveConfigToCache(singleUserConfig);
            _singleUserConfigHashCache.SaveConfigHash(configHash.HashString, singleUserConfig.Id, configHash.UserId);
        }
        catch (Exception)
        {
            // Null here means the failure came before or during the server fetch, such as in the
            // hash query or the cache read, so the config is fetched once more directly; if that
            // also throws, the public wrapper converts it.
            if (singleUserConfig == null)
            {
                singleUserConfig = _singleUserConfigProvider.GetSingleUserConfig(priority);
            }
        }
        return singleUserConfig;
    }

    private void SaveConfigToCache(CommonConfig config)
    {
        // The matching user's PassHash is cleared so it is not written to the cache, and the
        // finally block restores it from _authInfo.Password even if saving throws; the restored
        // value comes from the auth info, not from the value the config held.
        User userByName = config.GetUserByName(_authInfo.UserName);
        if (userByName != null)
        {
            userByName.PassHash = String.Empty;
        }
        try
        {
            _singleUserConfigCache.SaveConfig(config);
        }
        finally
        {
            if (userByName != null)
            {
                userByName.PassHash = _authInfo.Password;
            }
        }
    }

    private CommonConfig GetConfigFromCache(Guid configId, Guid userId)
    {
        CommonConfig config = _singleUserConfigCache.GetConfig(configId, userId);
        User userByName = config.GetUserByName(_authInfo.UserName);
        if (userByName != null)
        {
            // Cached copies hold an empty PassHash, so it is refilled from the auth info before
            // the config is returned.
            userByName.PassHash = _authInfo.Password;
        }
        return config;
    }

    string GetSemaphoreName(string url)
    {
        string hostFromUrl = UrlHelper.GetHostFromUrl(url);
        // 8080 is passed as the fallback port, and URLs with the same host and port share one lock
        // name of the form host=<host>,port=<port>.
        int port = UrlHelper.GetPortFromUrl(url, 8080);
        return string.Format("host={0},port={1}", hostFromUrl, port);
    }
}
