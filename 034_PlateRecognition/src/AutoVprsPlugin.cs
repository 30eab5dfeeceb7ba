using System;
using System.Runtime.InteropServices;

using Gardalor;

using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;

using Strings = Localization.Strings;

#region class AutoVprsPlugin

/// <summary>
/// Точка входа плагина: регистрирует анализатор распознавания номеров. <br/>
/// </summary>
[Guid("5E5767E8-F848-48FD-974C-C04E5CA187AA")]
internal class AutoVprsPlugin : IPlugin
{
    #region Реализация интерфейса IPlugin

    /// <summary>
    /// Идентификатор плагина
    /// </summary>
    public Guid Id => new Guid("5E5767E8-F848-48FD-974C-C04E5CA187AA");

    /// <summary>
    /// Имя плагина
    /// </summary>
    public string Name => Strings.AutoVPRSPlugin.Name + ". " + Strings.AutoVPRSPlugin.CalvaraPluginName + ".";

    /// <summary>
    /// Производитель
    /// </summary>
    public string Vendor
    {
        // This vendor string is fixed and does not depend on the localized plugin name.
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Инициализирует плагин (вызывается сразу после создания).<br/>
    /// Регистрирует анализатор, если модуль доступен.<br/>
    /// </summary>
    /// <param name="host">Расширенный набор функций ядра.</param>
    public void Initialize(IPluginHost host)
    {
        // Сохраняем ссылки на лог и информацию о ядре.
        PlateRecognitionCommon.Logger = host.GetLogManager().GetLogger("AutoVPRS");
        // Logger and AppInfo are assigned before registration so that the analyzer can use them as
        // soon as it exists.
        PlateRecognitionCommon.AppInfo = host.GetAppInfo();

        // The analyzer type is registered only when the module check passes; otherwise the plugin
        // loads with logging set up but adds no analyzer.
        if (PluginCommon.IsModuleAvailiable())
        {
            host.RegisterAnalyst(typeof(PlateAnalystPlugin));
        }
    }

    #endregion
}

#endregion
