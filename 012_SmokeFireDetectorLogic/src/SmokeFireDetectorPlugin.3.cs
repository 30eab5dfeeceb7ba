using System;
using System.Runtime.InteropServices;
using Gardalor;
using Localization.Strings;
using SmokeFireDetectorLogic;

/// <summary>
/// This Guid must match the one returned by Id.
/// </summary>
[Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
public class SmokeFireDetectorPlugin : IPlugin
{
    #region universal_implementation

    /// <summary>
    /// Идентификатор(GUID) плагина. Идентификатор должен * ОТЛИЧАТЬСЯ * от других плагинов.
    /// </summary>
    public Guid Id { get { return new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220"); } }
    /// <summary>
    /// Имя плагина отображаемое в списке аддонов.
    /// </summary>
    public string Name { get { return Plugins.SmokeFireDetector.PluginName + ". Common."; } }

    public string PlatformName { get { return "Macroscop"; } }

    /// <summary>
    /// Инициализация окружения.
    /// </summary>
    /// <param name="host"></param>
    public void Initialize(IPluginHost host)
    {
        //Получение информации о текущем приложении(производитель, модель, версия, etc).
        PluginAppInfoHolder.AppInfo = host.GetAppInfo();

        // All four event types are registered here, in one place, so the host knows every alarm
        // and overlay type this plugin raises.
        host.RegisterExternalEvent(typeof(SmokeAlarmEvent));
        host.RegisterExternalEvent(typeof(SmokeVisualisatorEvent));
        host.RegisterExternalEvent(typeof(FireAlarmEvent));
        host.RegisterExternalEvent(typeof(FireVisualisatorEvent));
    }    
    #endregion
}
