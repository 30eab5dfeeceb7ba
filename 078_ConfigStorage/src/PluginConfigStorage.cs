using System;
using Gardalor.ConfigProviding;
using BaseTypes.Helpers;
using BaseTypes.Helpers.Logging;
using Gardalor;
using Gardalor.Frozen.ConfigStorage;
using Gardalor.ObjectsBase;

/// <summary>
/// Хандлер для плагина-аналитики, реализует интерфейс IPluginConfigDataService
/// </summary>
internal class PluginConfigStorage : IService, IPluginConfigDataService
{
    private readonly IStorageService _storageLocationService;

    /// <summary>
    /// The storage service is read once here and kept for all later requests.
    /// </summary>
    public PluginConfigStorage(IConfigServiceHost configServiceHost)
    {
        _storageLocationService = configServiceHost.StorageService;
    }
    public byte[] GetPlan(Guid planId)
    {
        try
        {
            // Creates a new client of the storage for each request. Only a
            // ConfigStorageException becomes a null result; other exceptions reach the plugin.
            return _storageLocationService.LoadStorageSettings().ReceiveServerConfigBytes(planId);
        }
        catch (ConfigStorageException ex)
        {
            ErrorLogger.LogExceptionWithMessage(ex, "ЕХК: Ошибка при получении плана для плагина-аналитика");
            return null;
        }
    }
}
