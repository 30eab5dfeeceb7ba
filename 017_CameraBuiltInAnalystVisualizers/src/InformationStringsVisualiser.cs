#region

using System;
using System.Windows;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.InformationStrings;
using IPluginVisualizerSet = Gardalor.GUI.IPluginVisualizerSet;

#endregion

/// <summary>
/// Визуализатор для отображения информационных строк камеры
/// </summary>
internal class InformationStringsVisualiser : PluginVisualiser
{
    /// <summary>
    /// Менеджер для обновления панелей информации при визуализации
    /// </summary>
    private InformationStringsPanel _visualizerManager;

    /// <summary>
    /// Визуальная лента для временного отображения информации в текущем времени
    /// <para> Каждый плагин должен создавать свою визуальную ленту </para>
    /// </summary>
    private readonly DrawingVisual _pluginVisualRepresenter = new DrawingVisual();

    public InformationStringsVisualiser(Guid instanceGuid) : base(instanceGuid)
    {
    }

    /// <summary>
    /// Обязательный для реализации метод, возвращающий предоставитель визуальной ленты плагина
    /// </summary>
    /// <returns></returns>
    public override DrawingVisual RenderVisual
    {
        get { return _pluginVisualRepresenter; }
    }

    /// <summary>
    /// Обязательный для реализации метод, вызываемый после выбора плагина для визуализации
    /// </summary>
    /// <param name="channelId">Идентификатор канала, в котором выбран плагин для визуализации</param>
    /// <param name="pluginClientToolSet">Набор инструментов системы</param>
    /// <param name="pluginVisualizerSet">Интерфейс с возможностью визуализации</param>
    public override void Initialize(Guid channelId, IPluginClientToolSet pluginClientToolSet,
        IPluginVisualizerSet pluginVisualizerSet)
    {
        base.Initialize(channelId, pluginClientToolSet, pluginVisualizerSet);

        // No panel is created in archive mode, so ProcessEvent and Terminate also return early
        // there.
        if (ArchiveMode)
        {
            return;
        }

        // The previous panel is detached first, so a repeated Initialize leaves only one panel
        // handling canvas size changes.
        _visualizerManager?.Detach();
        _visualizerManager = new InformationStringsPanel(ControlsContrainer);
    }

    /// <summary>
    /// Процедура для обновления информации
    /// </summary>
    /// <param name="channelId">Идентификатор канала, в котором было получено событие</param>
    /// <param name="rawEvent">Текущее событие</param>
    /// <param name="isAlarm">Флаг, показывающий было ли получено событие в режиме тревоги</param>
    public override void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
    {
        // Only live events are shown, because the panel exists only outside archive mode.
        if (ArchiveMode)
        {
            return;
        }

        try
        {
            // Other events from the same analyst are ignored.
            var informationStringsEvent = rawEvent as CameraBuiltInUpdatingInformationStringsEvent;

            if (informationStringsEvent == null)
            {
                return;
            }

            // This stays null until Initialize has run outside archive mode.
            _visualizerManager?.OnInformationStringsUpdated(informationStringsEvent);
        }
        catch (Exception exception)
        {
            // The error is logged and swallowed, so one failing event does not stop later updates.
            ErrorLogger.Error(exception, "Error while visualizing counter");
        }
    }

    /// <summary>
    /// Обязательный для наследования метод  вызываемый при закрытии плагина и необходимый для уничтожения объектов
    /// </summary>
    public override void Release()
    {
        if (ArchiveMode)
        {
            return;
        }

        // Only the size handler is released, and the field keeps the detached panel.
        _visualizerManager?.Detach();
    }
}
