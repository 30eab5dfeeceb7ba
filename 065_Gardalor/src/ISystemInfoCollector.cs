using Gardalor;
using Gardalor.Config;

/// <summary>
/// Перегрузка метода заполнения данных по существующим конфигурациям
/// </summary>
public interface ISystemInfoCollector : IService, ISystemInfoProvider
{
    /// <summary>
    /// Adds information about one more named system built from its common config.
    /// </summary>
    void AddSystemInfo(string systemName, CommonConfig systemCommonConfig);
}
