using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Tampering.Common;
using GUISDK;

[PluginHasSettings]
[AnalystClient]
[PluginGUILocalizedName("Plugins.Tampering.TamperingPluginName")]
[Guid("37EA4B56-949B-4AB7-B8A7-80EB116BF56D")]
class TamperingAnalystClient : IVideoAnalystClient
{
    /// <summary>
    /// Изменение настроек канала плагином через графический интерфейс.
    /// </summary>
    /// <param name="channel">
    /// Идентификатор канала.
    /// </param>
    /// <param name="settingsHost">
    /// Службы аналитики.
    /// </param>
    /// <param name="settings">
    /// Параметры аналитической задачи.
    /// </param>
    /// <param name="decodingService">
    /// Провайдер кадров видеоаналитики.
    /// Необходим для получения таких данных как, ширина и высота кадра.
    /// </param>
    /// <param name="pluginClientToolSet">
    /// Набор приборов, предоставляемый стороной платформы.
    /// </param>
    /// <returns>
    /// Результат изменения настроек аналитической задачи.
    /// </returns>
    public PluginSettings SetSettings(
        Guid channel,
        ISettingsHost settingsHost,
        PluginSettings settings,
        Object decodingService,
        IPluginClientToolSet pluginClientToolSet)
    {
        // Null passes through as null. Any object other than TamperingSettings throws
        // InvalidCastException here.
        var tamperingSettings = (TamperingSettings)settings.channelSpecificSettings;

        // The dialog edits a new instance, built from the stored settings or from defaults when
        // the channel has none.
        var vm = new TamperingSettingsViewModel(tamperingSettings == null
                                                      ? TamperingSettings.GetDefaultSettings() : new TamperingSettings(tamperingSettings));

        // Owner is null when there is no Application or no active window. SingleOrDefault throws
        // if more than one window reports IsActive.
        var window = new TamperingSettingsWindow(channel)
        {
            DataContext = vm,
            Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive)
        };

        var dialogResult = window.ShowDialog();
        // ShowDialog returns bool?; null or false means the dialog was cancelled.
        if (dialogResult != null && (Boolean)dialogResult)
        {
            // Only the channel-specific part is replaced; generalSettings is passed through
            // untouched.
            return new PluginSettings
            {
                generalSettings = settings.generalSettings,
                channelSpecificSettings = vm.ToSettings(),
            };
        }

        // On cancel the caller gets back the very object it passed in.
        return settings;
    }

    /// <summary>
    /// Клиент плагина должен уметь делать копию своих канальных настроек.
    /// </summary>
    /// <param name="channelSpecificSettings"> Настройки вкладки "Аналитика".</param>
    public object GetChannelSpecificSettingsCopy(Object channelSpecificSettings)
    {
        return BinarySerializer.DeepClone<Object>(channelSpecificSettings);
    }

    /// <summary>
    /// Плагин использует сервис декодирования кадров для получения данных (только для нативного режима Алариуса).
    /// </summary>
    public Boolean NeedFrameDecodingService()
    {
        return false;
    }

    /// <summary>
    /// Плагин в данном случае не использует зоны (только для нативного режима Алариуса).
    /// </summary>
    /// <param name="channelSpecificSettings">Специфические настройки.</param>
    /// <returns>Список зон анализа.</returns>
    public List<VideoAnalystZone> GetZones(Object channelSpecificSettings)
    {
        // Always a new empty list, never null.
        return new List<VideoAnalystZone>();
    }
}
