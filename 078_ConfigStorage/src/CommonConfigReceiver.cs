/*
 * Serves per-user configs built from one shared, cached server config. A caller of
 * TryGetConfigForUser puts a ConfigRequest on a queue and blocks on its event. A few worker
 * threads, started in the constructor, take requests off the queue, build that user's config from
 * the cached serialized config, and signal the event. The cache is a byte array filled by a
 * background task at startup and replaced by ApplyConfigBytes, with server-side channel settings
 * stripped first. ServersConfigReader is a thin wrapper that reads the server config from file.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigHash;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using Gardalor.Util.TaskUtility;

internal class ServersConfigReader : IService, IServersConfigReader
{
    private readonly IConfigService _configStorageService;
    public ServersConfigReader(IConfigService configStorageService)
    {
        _configStorageService = configStorageService;
    }

    public ServersConfig GetConfig()
    {
        var config = _configStorageService.ServerConfigReader.GetConfigFromFile();
        return new ServersConfig(config);
    }
}

internal class MultiServerConfigBackuper : IDisposable, IUserConfigProvider
{
    private readonly IConfigService _configStorageService;
    private readonly IConfigFileStorage _configStorageConfigReader;

    /// <summary>
    /// Soft limit on queued requests; important requests are queued regardless of the queue length.
    /// </summary>
    private const int MaxRungingTasksForReceivingClientsConfigs = 500;
    /// <summary>
    /// Times are in milliseconds: 120 s by default, or 240 s when the config asks for increased
    /// update intervals. The chosen value is both how long a caller waits and how old a queued
    /// request may get.
    /// </summary>
    private const int DefaultConfigUpdateInterval = 120*1000;
    private const int IncreaseConfigUpdateInterval = 120*1000*2;

    private readonly int _threadsCount;

    private byte[] _cachedConfig;
    private volatile bool _isDisposed;

    private readonly ConcurrentQueue<ConfigRequest> _configStorageRequestQueue =
        new ConcurrentQueue<ConfigRequest>();
    private readonly int _configWaitingTimeout;

    public MultiServerConfigBackuper(IConfigService configStorageService,
        IConfigFileStorage configStorageConfigReader)
    {
        _configStorageService = configStorageService;
        _configStorageConfigReader = configStorageConfigReader;

        CommonConfig serverConfig;
        // If the config cannot be read here, serverConfig stays null and the default interval is
        // used.
        try
        {
            serverConfig = _configStorageConfigReader.GetConfig();
        }
        catch
        {
            serverConfig = null;
        }
        _configWaitingTimeout = (serverConfig?.NeedUseIncreasedUpdateIntervals ?? false)
            ? IncreaseConfigUpdateInterval
            : DefaultConfigUpdateInterval;

        // Half the processors, capped at 4 and at least 1: 1 core gives 0 and then 1, 6 cores give
        // 3, and 16 cores give 8 and then 4.
        _threadsCount = Math.Min(Environment.ProcessorCount/2, 4);
        if (_threadsCount == 0)
        {
            _threadsCount = 1;
        }
        SetConfigGettersThreads();
        // Fills the cache off the constructor thread; until it finishes, workers that see an empty
        // cache read the file themselves.
        TaskLauncher.RunLongRunningTaskAsync(() =>
        {
            serverConfig = _configStorageConfigReader.GetConfigFromFile();
            SaveConfigToCache(serverConfig);
        }, "Exception during task execution");
    }

    public CommonConfig TryGetConfigForUser(AuthInfo authInfo, string serverUrl, bool isImportantRequest)
    {
        try
        {
            var configInfo = new ConfigRequest(authInfo, serverUrl);
            try
            {
                AddConfigStorageRequests(configInfo, isImportantRequest);
                // On a timeout the request keeps a null Config, so the checks below return null.
                if (configInfo.ConfigReady.WaitOne(_configWaitingTimeout))
                {
                    configInfo.ConfigReady.Dispose();
                }
            }
            catch(GardalorException)
            {
                // Reached when the queue is over its limit and the request is not important.
                configInfo.ConfigReady.Dispose();
                return null;
            }

            if (configInfo.Config == null)
            {
                // A worker stores its exception here, and it is rethrown on the caller's thread.
                if (configInfo.Failure != null)
                {
                    throw configInfo.Failure;
                }
                return null;
            }

            return configInfo.Config;
        }
        catch (AggregateException e)
        {
            // Unwraps an AggregateException and rethrows its first inner exception.
            throw e.InnerExceptions[0];
        }
    }

    /// <summary>
    /// Reads the file when the cache is empty; otherwise it deserializes a fresh copy from the
    /// cached bytes, so the per-user conversion below never changes the cache.
    /// </summary>
    public CommonConfig GetConfigForUserInternal(AuthInfo authInfo, string serverUrl)
    {
        var serverGuid = _configStorageService.SingleServerConfigReader.TryGetServerId();
        CommonConfig config;
        if (_cachedConfig == null)
        {
            config = _configStorageConfigReader.GetConfigFromFile();
            SaveConfigToCache(config);
        }
        else
        {
            config = GetConfigFromCache();
        }
        CommonConfigExtensions.ConvertToSingleUserConfig(config, authInfo, serverUrl, serverGuid);
        return config;            
    }

    public void ApplyConfigBytes(byte[] configBytes)
    {
        // This is a reference comparison: the same array instance is skipped, but equal bytes in a
        // different array are still unzipped and re-cached.
        if (configBytes == _cachedConfig)
        {
            return;
        }
        var config = CommonConfigUnzipper.GetUnzippedConfig(configBytes);
        RemoveServerSideSettings(config);
        var serverStructure = config.PrepareForHash();
        _cachedConfig = ConfigSerializer.Serialize(serverStructure);
    }

    public void Dispose()
    {
        _isDisposed = true;
    }

    private void AddConfigStorageRequests(ConfigRequest configStorageRequest, bool isImportantRequest)
    {
        if ((_configStorageRequestQueue.Count < MaxRungingTasksForReceivingClientsConfigs) || isImportantRequest)
        {
            _configStorageRequestQueue.Enqueue(configStorageRequest);
        }
        else
        {
            throw new GardalorException("too many clients config receivers at the same time");
        }
    }

    private void SetConfigGettersThreads()
    {
        for (var i = 0; i < _threadsCount; ++i)
        {
            // Each thread runs ExecuteThread, polling the shared queue until it is cancelled or
            // disposed.
            ThreadWrapper.Run(ExecuteThread, $"MultiServerBackuper_getClientsInfo_{i + 1}", ThreadUtils.ThreadMaxStackSize);
        }
    }

    private void RemoveServerSideSettings(CommonConfig commonConfig)
    {
        // Only SecChannels are stripped; these settings are cleared before the config is cached
        // and handed to clients.
        foreach (var channel in commonConfig.ChannelsConfig.SecChannels)
        {
            channel.SheduledTasksList = null;
            channel.EventProcessorsSettings = null;
            channel.EventHandlers = null;
            channel.ArchiveSheduleWeekIntervals = null;
            channel.ExternalDeviceInformation = null;
            channel.OnvifSettings = null;
            channel.PanoramicMode = null;
            channel.WasherParameters = null;
            channel.ArchiveThinningSettings = null;
            channel.PerspectiveSettings = null;
            channel.SoundDetectorSettings = null;
        }
    }

    private void ExecuteThread(ThreadArgs threadArgs)
    {
        // Dispose only sets the flag, so each thread stops at the start of its next iteration.
        while (threadArgs.IsNotCanceled && !_isDisposed)
        {
            ConfigRequest requestInfo = null;
            try
            {
                // An empty queue leaves requestInfo null; the finally block still sleeps, so idle
                // threads poll every 100 ms.
                _configStorageRequestQueue.TryDequeue(out requestInfo);
                if (requestInfo == null)
                {
                    continue;
                }

                // The caller has already stopped waiting on an expired request, so it is dropped
                // without building a config.
                if ((DateTime.UtcNow - requestInfo.CreatedUtc).TotalMilliseconds > _configWaitingTimeout)
                {
                    requestInfo.ConfigReady.Dispose();
                    continue;
                }
                try
                {
                    var commonConfig = GetConfigForUserInternal(requestInfo.AuthInfo, requestInfo.ServerUrl);
                    if (commonConfig != null)
                    {
                        requestInfo.SetCommonConfig(commonConfig);
                    }
                }
                catch (Exception e)
                {
                    // The failure is stored before the event is set, so the woken caller sees it.
                    // It is then rethrown so the outer catch logs it.
                    requestInfo.Failure = e;
                    requestInfo.ConfigReady.Set();
                    throw;
                }
            }
            catch (Exception e)
            {
                ErrorReporter.LogError(e,
                    $"Ошибка при получении однопользовательской конфигурации для пользователя: {requestInfo?.AuthInfo.UserName}");
            }
            finally
            {
                // Runs after every iteration, including the ones ended by continue, and limits
                // each thread to about ten requests a second.
                System.Threading.Thread.Sleep(100);
            }
        }
    }

    private CommonConfig GetConfigFromCache()
    {
        CommonConfig config;
        var binaryFormatter = new BinaryFormatter();
        using (var stream = new MemoryStream())
        {
            // The cached bytes are copied into a stream and rewound, so BinaryFormatter builds a
            // new object graph on each call.
            stream.Write(_cachedConfig, 0, _cachedConfig.Length);
            stream.Position = 0;

            config = (CommonConfig) binaryFormatter.Deserialize(stream);
        }
        return config;
    }

    private void SaveConfigToCache(CommonConfig config)
    {
        RemoveServerSideSettings(config);
        // The result of PrepareForHash is what gets serialized and cached, not the stripped object
        // itself.
        config = config.PrepareForHash();
        _cachedConfig = ConfigSerializer.Serialize(config);
    }
}

/// <summary>
/// слепок параметров для кеширования, для получения индивидуального конфига клиента
/// </summary>
internal class ConfigRequest
{
    private readonly AuthInfo _authInfo;
    private readonly string _localUrl;
    private readonly DateTime _creationUtcTime;

    /// <summary>
    /// Set only through SetCommonConfig, which also signals ConfigReady, so a waiter woken by that
    /// call sees the config.
    /// </summary>
    public CommonConfig Config { get; private set; }
    public Exception Failure;

    public Guid Id { get; } = Guid.NewGuid();
    public ConfigRequest(AuthInfo authInfo, string localUrl)
    {
        _authInfo = authInfo;
        _localUrl = localUrl;
        _creationUtcTime = DateTime.UtcNow;
        // Starts unsignaled; it is set either by SetCommonConfig or by a worker after a failure.
        ConfigReady = new ManualResetEvent(false);
    }

    public void SetCommonConfig(CommonConfig config)
    {
        Config = config;
        ConfigReady.Set();
    }

    public AuthInfo AuthInfo => _authInfo;
    public string ServerUrl => _localUrl;

    public ManualResetEvent ConfigReady { get; }
    public DateTime CreatedUtc => _creationUtcTime;
}
