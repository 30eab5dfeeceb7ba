/*
 * Holds the current common configuration and reloads it when a change is signalled.
 * SetCommonConfig lets CommonConfigChanging handlers veto a replacement. After any replacement
 * except the first, OnConfigChanged fetches a fresh config from the client config holder or
 * directly from the server, then rebuilds its channels through LocalConfig. If the old and new
 * channel ids match, the fresh config is installed and ConfigUpdated fires; otherwise
 * RestartRequested fires. The _isConfigChanging flag keeps these steps from overlapping, and after
 * a restart request only ResetChangedConfigState clears it.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

public class CommonConfigHolder : IService, ICommonConfigController, ICommonConfigReader
{
    private readonly ClientConfigHolder _clientConfigHolder;
    private readonly ConfigProviderFactory _configProviderFactory;
    private CommonConfig _currentCommonConfig;
    /// <summary>
    /// Set while a reload or restart request is in progress; OnConfigChanged and
    /// OnConfigChangedCritical return at once until it is cleared.
    /// </summary>
    private bool _isConfigChanging;
    public CommonConfigHolder(ClientConfigHolder clientConfigHolder, ConfigProviderFactory configProviderFactory)
    {
        _clientConfigHolder = clientConfigHolder;
        _configProviderFactory = configProviderFactory;
    }
    public event Action<CommonConfigChangingEventArgs> CommonConfigChanging;
    public event Action RestartRequested;
    public event Action ConfigUpdated;
    public bool HasCommonConfig
    {
        get
        {
            return _currentCommonConfig != null;
        }
    }
    public CommonConfig GetCommonConfig()
    {
        if (_currentCommonConfig == null)
        {
            throw new CommonConfigNotFoundException();
        }
        return _currentCommonConfig;
    }
    public void SetCommonConfig(CommonConfig commonConfig)
    {
        // Captured before the assignment because the first config is installed without a reload.
        // For example, null then A only stores A, while A then B stores B and then calls
        // OnConfigChanged.
        bool isFirstConfig = _currentCommonConfig == null;
        CommonConfigChangingEventArgs args = new CommonConfigChangingEventArgs(_currentCommonConfig, commonConfig);
        CommonConfigChanging?.Invoke(args);
        // A handler that sets CancelChange keeps the old config in place and skips the reload.
        if (args.CancelChange)
        {
            return;
        }
        _currentCommonConfig = commonConfig;
        if (!isFirstConfig)
        {
            OnConfigChanged();
        }
    }
    public void OnConfigChangedCritical()
    {
        if (_isConfigChanging)
        {
            return;
        }
        // The flag stays set after a restart request, so no further reload or restart runs until
        // ResetChangedConfigState is called.
        _isConfigChanging = true;
        ErrorLogger.GetLogger().LogInfo("Application restarted due to config change");
        RestartRequested?.Invoke();
    }
    public void OnConfigChanged()
    {
        if (_isConfigChanging)
        {
            return;
        }
        _isConfigChanging = true;
        CommonConfig oldConfig = _currentCommonConfig;
        // Null means neither source produced a config, so the flag is cleared and the current
        // config is kept.
        CommonConfig newConfig = RequestNewCommonConfigOrDefault();
        if (newConfig == null)
        {
            _isConfigChanging = false;
            return;
        }
        ErrorLogger.GetLogger("ChannelsDeletedOrAddedInConfig").LogInfo("Попытка обновить общую конфигурацию без перезагрузки.");
        // The channel config is rebuilt through LocalConfig before the comparison, so the check
        // runs on the channels LocalConfig constructs rather than on the list as received.
        LocalConfig localConfig = new LocalConfig();
        localConfig.Initialize(newConfig);
        newConfig.SetChannelsConfig(localConfig.ConstructLocalChannelsConfig(newConfig.ChannelsConfig, true, true));
        if (!DoChannelsMatchInConfigs(oldConfig.ChannelsConfig, newConfig.ChannelsConfig))
        {
            ErrorLogger.GetLogger("ChannelsToServersBindingsChangedProcess").LogInfo("Не совпадают конфигурации каналов - нужна перезагрузка клиентов");
            // The flag is cleared first, or OnConfigChangedCritical would return early and never
            // request the restart. The flag then stays set and the new config is not installed.
            _isConfigChanging = false;
            OnConfigChangedCritical();
            return;
        }
        // The channel ids match, so the new config is swapped in without a restart. ConfigUpdated
        // listeners are notified only after the flag is cleared.
        _currentCommonConfig = newConfig;
        _isConfigChanging = false;
        ConfigUpdated?.Invoke();
    }
    public void ResetChangedConfigState()
    {
        _isConfigChanging = false;
    }
    /// <summary>
    /// Runs the action at once on the calling thread; a null action is rejected.
    /// </summary>
    public void SynchronizedBlock(Action action)
    {
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }
        action.Invoke();
    }
    private CommonConfig RequestNewCommonConfigOrDefault()
    {
        ClientInitArgs initArgs = NetworkProtocolProvider.GetClientInitArgs();
        try
        {
            ConfigResponse response = _clientConfigHolder.RequestConfig(initArgs);
            // When the holder can answer without the server, its answer is final: a failed
            // response yields null instead of falling back to the server.
            if (!response.RequiresServerConfig())
            {
                return response.IsSuccessful() ? response.CommonConfig : null;
            }
        }
        catch (Exception ex)
        {
            // Any failure from the holder is logged and yields null, and the server is not asked.
            ErrorLogger.ReportException(ex, "Error on receive cloud config from ClientConfigHolder");
            return null;
        }
        return ReceiveCommonConfig(initArgs);
    }
    private CommonConfig ReceiveCommonConfig(ClientInitArgs credentials)
    {
        CommonConfig config = null;
        ServerUrls serverUrls = new ServerUrls(credentials.GetServerUrl());
        try
        {
            // Asks the server for this user's config with server priority. A
            // ConfigProviderException leaves config null; other exceptions propagate.
            config = _configProviderFactory.CreateSingleUserConfigProvider(serverUrls, credentials.GetUserCredentials()).GetSingleUserConfig(ClientsConfigPriority.Server);
        }
        catch (ConfigProviderException)
        {
        }
        return config;
    }
    /// <summary>
    /// Channels match when both lists have the same count and every id in each list is found in the
    /// other; only ids are compared. Example: old {1, 2} and new {1, 3} both have a count of 2, but
    /// id 2 is missing from the new list, so the result is false.
    /// </summary>
    private bool DoChannelsMatchInConfigs(ChannelsConfig channelsConfigOld, ChannelsConfig channelsConfigNew)
    {
        if (channelsConfigOld.SecChannelsCount != channelsConfigNew.SecChannelsCount)
        {
            ErrorLogger.GetLogger("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("Не совпадают количества каналов в конфигурациях (старая: {0}, новая: {1}) - нужна перезагрузка клиентов", channelsConfigOld.SecChannelsCount, channelsConfigNew.SecChannelsCount));
            return false;
        }
        foreach (SecChannel channel in channelsConfigOld.SecChannels)
        {
            if (channelsConfigNew.GetChannel(channel.Id) == null)
            {
                ErrorLogger.GetLogger("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("В новой конфигурации нет канала {0} из старой - нужна перезагрузка клиентов", channel.Id));
                return false;
            }
        }
        foreach (SecChannel channel in channelsConfigNew.SecChannels)
        {
            if (channelsConfigOld.GetChannel(channel.Id) == null)
            {
                ErrorLogger.GetLogger("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("В старой конфигурации нет канала {0} из новой конфигурации - нужна перезагрузка клиентов", channel.Id));
                return false;
            }
        }
        return true;
    }
}
