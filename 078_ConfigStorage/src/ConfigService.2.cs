/*
 * Stores configs, plan images and the videowall config through a ConfigStorage2 bound to
 * StoragePaths.ProductionPaths, and answers reads from that same store. MakeBackup writes the
 * incoming config synchronously. A background task then uses the server client from the host's
 * StorageService to fetch each referenced plan image and, unless the videowall feature is
 * disabled, the videowall config, and saves them into the store. Failures in that background step
 * are only logged, so it never fails the caller.
 */
using System;
using System.Threading.Tasks;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;

using ConfigStorage.RequestProcessors;


internal class ConfigService : IService, IConfigStorageService
{
    private readonly ConfigStorage2 _configStorage;
    private readonly DisabledFeaturesInfo _disabledFeaturesInfo;
    private readonly IConfigServiceHost _serviceHost;
    private readonly IMcLogger _logger = LoggerHub.ConfigStorageBackupLogger;

    public ConfigService(DisabledFeaturesInfo disabledFeaturesInfo, IConfigServiceHost serviceHost)
    {
        _disabledFeaturesInfo = disabledFeaturesInfo;
        _serviceHost = serviceHost;
        _configStorage = new ConfigStorage2(StoragePaths.ProductionPaths,
            LoggerHub.ConfigStorageBackupConfigLogger);
    }

    public void SaveConfig(CommonConfig config)
    {
        _configStorage.WriteConfig(config);
    }

    public void SaveServerBytes(string name, byte[] data)
    {
        _configStorage.WritePlan(name, data);
    }

    public void SaveVideowallConfig(VideowallConfig videowallConfig)
    {
        _configStorage.WriteVideowallConfig(videowallConfig);
    }

    public byte[] GetServerFile(Guid id)
    {
        return _configStorage.ReadPlanData(id);
    }

    public CommonConfig GetSingleUserConfig(AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId)
    {
        // Works on a deep copy: ConvertToSingleUserConfig returns nothing and so changes the
        // object it is given, and the copy keeps that change off the instance ReadConfig returned.
        CommonConfig config = GetConfig().GetDeepCopy();

        CommonConfigExtensions.ConvertToSingleUserConfig(config, authInfo, connectedServerUrl, connectedServerId);

        return config;
    }

    public VideowallConfig GetVideowallConfig()
    {
        return _configStorage.ReadVideowallConfig();
    }

    public CommonConfig GetConfig()
    {
        return _configStorage.ReadConfig();
    }

    public void MakeBackup(CommonConfig newConfig)
    {
        _logger.LogInfo(
            $"Сохраняем новый бекап: {newConfig.Name}, revId = {newConfig.RevId}, channelsCount = {newConfig.ChannelsConfig.SecChannelsCount}," +
            $" serversCount = {newConfig.ServersCount}.");

        // The config is saved before the task starts, so a failure here reaches the caller. The
        // later plan and videowall fetches cannot undo this save.
        SaveConfig(newConfig);

        Task.Run(() =>
        {
            try
            {
                // Any exception from loading settings or from UpdatePlansAndVideowall ends in the
                // catch below and is only logged. This includes types that the
                // ConfigStorageException handlers there do not catch.
                IServerConfigClient configDataProvider = _serviceHost.StorageService.LoadStorageSettings();
                UpdatePlansAndVideowall(configDataProvider, newConfig);
            }
            catch (Exception e)
            {
                LoggerHub.LogExceptionWithMessage(e, "Ошибка при попытке обновить планы и видеостену в бекапе");
            }
        });
    }

    private void UpdatePlansAndVideowall(IServerConfigClient configDataProvider, CommonConfig newConfig)
    {
        var plans = newConfig.Plans;

        // обновим все планы, которые после добавления - были получены нами как стартфейл сервер
        if (plans != null)
        {
            foreach (var plan in plans)
            {
                // Skips plans with an empty ImageId or Id. Other plans have their image fetched
                // and saved with the ImageId string as its name.
                if (plan.ImageId == Guid.Empty
                    || plan.Id == Guid.Empty)
                {
                    continue;
                }

                try
                {
                    // получаем картинку плана с реального сервера

                    var imageData = configDataProvider.ReceiveServerConfigBytes(plan.ImageId);
                    if (imageData != null)
                    {
                        SaveServerBytes(plan.ImageId.ToString(), imageData);
                    }
                }
                catch (ConfigStorageException e)
                {
                    LoggerHub.LogExceptionWithMessage(e, $"Ошибка при сохранении плана при сохранении конфига: {plan.ImageId}.");
                }
            }
        }

        if (_disabledFeaturesInfo.IsVideowallDisabled())
        {
             // если у нас видеостены вообще нет, то нам не важно какая видеостена в бекапе, и какая у нас
            return;
        }

        // сохраним так же видеостену
        try
        {
            // Exceptions other than ConfigStorageException from this fetch or save go up to
            // MakeBackup's background catch.
            VideowallConfig videowallConfig = configDataProvider.ReceiveVideowallConfig();

            SaveVideowallConfig(videowallConfig);
        }
        catch (ConfigStorageException e)
        {
            LoggerHub.LogExceptionWithMessage(e, "Ошибка при попытке сделать бекап видеостены.");
            // видеостена не можем быть восстановлена
            // если видеостены вообще нет - то и ладно
        }
    }
}
