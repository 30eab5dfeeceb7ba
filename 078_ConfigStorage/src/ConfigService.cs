/*
 * Keeps a local copy of the configuration through a ConfigManager bound to the Default file set.
 * Reads and writes of the common config, plan bytes and videowall config go straight to that
 * manager. MakeBackup writes the new config at once, then on a background task opens a config
 * consumer from the injected settings and pulls plan images and the videowall config from it,
 * saving each through the same manager.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.PatternConfig;
using Gardalor.Tools;
using Newtonsoft.Json;

class ConfigService : IService, IConfigFileStorage
{
    /// <summary>
    /// Every read and write in this class goes through this one manager, which uses the Default
    /// paths and the backup config logger.
    /// </summary>
    private readonly ConfigManager _fileStorage = new ConfigManager(StorageFileSet.Default, ConfigStorageLoggers.ConfigStorageBackupConfigLogger);

    private readonly IConfigService _settings;
    private readonly IMcLogger log = ConfigStorageLoggers.ConfigStorageBackupLogger;
    public ConfigService(IConfigService settings)
    {
        _settings = settings;

    }
    private void SaveConfig(CommonConfig config)
    {
        // The channel-binding check runs before the write, so every config saved here passes
        // through it first.
        config.CheckChannelBindingsInConfig();
        _fileStorage.WriteConfig(config);
    }

    public void SaveFileBytes(string itemName, byte[] imageData)
    {
        _fileStorage.WritePlan(itemName, imageData);
    }

    public void SaveVideowallConfig(VideowallConfig vwConfig) 
    {
        _fileStorage.WriteVideowallConfig(vwConfig);
    }

    public byte[] GetServerConfigBytes(Guid id) 
    {
        return _fileStorage.ReadPlan(id);
    }

    public CommonConfig GetConfigFromFile()
    {
        return _fileStorage.ReadConfigFromFile();
    }

    public VideowallConfig GetVideowallConfig()
    {
        return _fileStorage.ReadVideowallConfig();
    }

    public CommonConfig GetConfig()
    {
        var config = _fileStorage.ReadConfig();
        config.LogMultiServerInfo();

        return config;
    }

    public void MakeBackup(CommonConfig newConfig)
    {
        log.LogInfo($"Сохраняем новый бекап: {newConfig.Name}, revId = {newConfig.RevId}, channelsCount = {newConfig.ChannelsConfig.SecChannelsCount}," +
            $" serversCount = {newConfig.ServersCount}.");
        SaveConfig(newConfig);
        // Plans and videowall are fetched off the caller's thread, so MakeBackup returns once the
        // config itself is written. Any exception in the task is only logged, and the caller never
        // learns whether this part worked.
        Task.Run(() =>
        {
            try
            {
                var consumer = _settings.ConfigDataProvider.OpenCommonConfigConsumer();
                UpdatePlansAndVideowall(consumer, newConfig);
            }
            catch (Exception ex)
            {
                ConfigStorageLoggers.LogExceptionInfo(ex, "Ошибка при попытке обновить планы и видеостену в бекапе");
            }
        });
    }

    private void UpdatePlansAndVideowall(IServerConfigClient configDataProvider, CommonConfig newConfig)
    {
        var plans = newConfig.Plans;
        if (plans != null)
        foreach (var plan in plans)
        {
            // Plans missing either id are skipped. Saved bytes are keyed by the image id's string
            // form, and a null reply saves nothing.
            if (plan.ImageId == Guid.Empty || plan.Id == Guid.Empty)
                continue;
            // Only ConfigStorageException is caught per plan, so the loop goes on after that kind
            // of failure. Any other exception reaches the outer catch in MakeBackup, which skips
            // the remaining plans and the videowall.
            try
            {
                var planData = configDataProvider.ReceiveServerConfigBytes(plan.ImageId);
                if (planData != null)
                    SaveFileBytes(plan.ImageId.ToString(), planData);
            }
            catch (ConfigStorageException ex)
            {
                ConfigStorageLoggers.LogExceptionInfo(ex, $"Ошибка при сохранении плана при сохранении конфига: {plan.ImageId}.");
            }
        }
        // If any server's license disables the videowall, nothing is fetched or saved for it. With
        // an empty server list, the fetch goes ahead.
        if (newConfig.Servers.Any(x => x.LicParams.IsVideoWallDisabled))
            return;
        try
        {
            var vw = configDataProvider.ReceiveVideowallConfig();
            SaveVideowallConfig(vw);
        }
        catch (ConfigStorageException ex)
        {
            ConfigStorageLoggers.LogExceptionInfo(ex, "Ошибка при попытке сделать бекап видеостены.");
        }
    }
}
