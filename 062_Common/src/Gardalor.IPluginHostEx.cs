using Gardalor;

/// <summary>
/// Доступ к менеджеру логов хоста плагинов
/// </summary>
public static class PluginLogHost
{
	/// <summary>
	/// Менеджер логов
	/// </summary>
	static IMcLogMgr _logManager;

    /// <summary>
    /// Менеджер логов
    /// </summary>
    public static IMcLogMgr LogManager
    {
        get { 
            return _logManager; 
        }

        private set { _logManager = value; }
    }

    /// <summary>
    /// Инициализация логирования
    /// </summary>
    /// <param name="host">IPluginHost</param>
    public static void InitializeLogging(IPluginHost host)
	{
		// This must run before LogManager is read; until then LogManager stays null.
		LogManager = host.GetLogManager();
	}
}
