/*
 * Returns stored plan data by plan id, read through the storage service taken from the config
 * service at construction; storage failures are logged and turned into null.
 */
using System;
using Gardalor;
using Gardalor.Frozen.ConfigStorage;

internal class PluginConfigService : IService, IPluginConfigDataService
{
    #region Поля

    private readonly IStorageService _storageService;

    #endregion Поля

    #region Конструктор

    public PluginConfigService(IConfigService configService)
    {
        _storageService = configService.StorageService;
    }

    #endregion Конструктор

    #region Публичные методы

    public byte[] GetPlan(Guid planId)
    {
        try
        {
            return _storageService.LoadStorageSettings().GetPlan(planId);
        }
        catch (Gardalor.ConfigProviding.ConfigStorageException e)
        {
            // Only ConfigStorageException is caught, so the caller gets null on that failure; any
            // other exception from loading settings or reading the plan propagates.
            ErrorReporter.LogError(e, "ЕХК: Ошибка при получении плана для плагина-аналитика");
            return null;
        }
    }

    #endregion Публичные методы
}
