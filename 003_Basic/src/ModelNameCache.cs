/*
 * Keeps a process-wide, lock-guarded map from model id to model name that is created on the first
 * registration. The first name registered for an id is kept, and later ones are ignored. Lookups
 * of unknown ids, or lookups made before any registration, return string.Empty. Both methods catch
 * and log exceptions instead of passing them on.
 */
using System;
using System.Collections.Generic;

public static class ModelNameCache
{
    private static readonly object _syncRoot = new object();
    private static Dictionary<Guid, string> _modelNameByModelId;

    public static string GetModelName(Guid modelId)
    {
        try
        {
            lock (_syncRoot)
            {
                string modelName;
                if (_modelNameByModelId == null || !_modelNameByModelId.TryGetValue(modelId, out modelName))
                {
                    modelName = string.Empty;
                }
                return modelName;
            }
        }
        catch (Exception ex)
        {
            LogFacade.LogDebugException(ex, "Ошибка получения названия модели по Id");
            return string.Empty;
        }
    }

    public static void RegisterModelName(Guid modelId, string modelName)
    {
        try
        {
            lock (_syncRoot)
            {
                if (_modelNameByModelId == null)
                {
                    _modelNameByModelId = new Dictionary<Guid, string>();
                }

                // A repeat registration for the same id leaves the stored name unchanged instead
                // of throwing.
                if (!_modelNameByModelId.ContainsKey(modelId))
                {
                    _modelNameByModelId.Add(modelId, modelName);
                }
            }
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при добавлении соответствия Guid'a и названия модели");
        }
    }
}
