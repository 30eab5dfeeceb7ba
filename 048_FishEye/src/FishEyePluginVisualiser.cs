using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Gardalor;
using Gardalor.GUI;

using FishEye;
using FishEye.DewarpEngines;

/// <summary>
/// Плагин - приемник потока видеоданных с карточки + его отображение.
/// </summary>
class FishEyePluginVisualiser : PluginVisualiser
{
    #region Члены класса

    /// <summary>
    /// Указатель на набор функций плагина
    /// </summary>
    private IPluginClientToolSet _clientToolSet;

    /// <summary>
    /// Указатель на набор визуализаторов
    /// </summary>
    private IPluginVisualizerSet _visualizerSet;

    /// <summary>
    /// Набор параметров
    /// </summary>
    private PluginVisualizerParams _visualizerParams;

    /// <summary>
    /// Настройки плагина
    /// </summary>
    private FishEyeVisualisatorSettings _settings;

    /// <summary>
    /// Ширина панели инструментов в пикселях
    /// </summary>
    public const int ControlPanelWidth = 50;

    /// <summary>
    /// Высота панели инструментов в пикселях
    /// </summary>
    public const int ControlPanelHeight = 60;

    /// <summary>
    /// Движок FishEye
    /// </summary>
    private FishEyeVideoTransformer _transformer;

    /// <summary>
    /// Меню плагина
    /// </summary>
    private FishEyeMenu _menu;

    /// <summary>
    /// Панель управления интерфейса
    /// </summary>
    private PtzOverlayController _overlayController;

    /// <summary>
    /// Управление камерой
    /// </summary>
    private KeyboardPtzHandler _keyboardHandler;

    /// <summary>
    /// Конфигурация
    /// </summary>
    private FishEyeConfigurator _configurator;

    /// <summary>
    /// Видуал плагина
    /// </summary>
    private readonly DrawingVisual _visual;

    #endregion

    /// <summary>
    /// Инициализация объекта-визуализатора плагина.
    /// </summary>
    /// <param name="channelId">Номер канала в который встроен объект-плагин</param>
    /// <param name="toolSet">Указатель на набор функций плагина (интерфейс IPluginClientToolSet)</param>
    /// <param name="visualizerSet">Указатель на набор визуализаторов (интерфейс IPluginVisualizerSet)</param>            
    public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(channelId, toolSet, visualizerSet);

        // Сохраняем ссылку на интерфейс-набор функций плагина
        _clientToolSet = toolSet;
        _visualizerParams = visualizerSet.VisualizeParams;

        // Забираем настройки конфигурации 
        _settings = GetSettings(_visualizerParams.ParamsRef, channelId);

        // Инициализация меню масштабирования.
        _menu = new FishEyeMenu();

        // Инициализация управления PTZ камерой
        _keyboardHandler = new KeyboardPtzHandler();

        _transformer = new FishEyeVideoTransformer(_settings);

        // Инициализация управления интерфейсом
        _overlayController = new PtzOverlayController(ControlsContrainer); // Общая панель для управления плагином

        // Инициализация конфигурации
        _configurator = new FishEyeConfigurator(_settings, _keyboardHandler, _overlayController);

        //Добавляем пункт в основное меню
        RegisterPluginMenuAction(_menu.CreateMenu(_settings));

        //Добавляем элементы меню на форму
        _overlayController.AddControls();

        // Kept for Release, which needs it to unsubscribe the keyboard handlers.
        _visualizerSet = visualizerSet;


        // Подписка на события
        SubscribeEvents();

        // Применение сохраненного режима и видимости джойстиков
        _menu.SetVisMode(_settings.Mode);
        // Mode must be set only after SubscribeEvents and the configurator exist, since SetMode
        // raises SettingsChanged.
        _transformer.SetMode(_settings.Mode);
        _overlayController.SetMode(_settings.Mode);
        _configurator.OnModeChanged(_settings.Mode);

        // Menu check state and the actual joystick visibility are both set from the same saved
        // flag.
        _menu.SetJoysticksVisible(_settings.IsJoysticsVisible);
        _overlayController.SetJoysticksVisible(_settings.IsJoysticsVisible);
    }

    /// <summary>
    /// Визуал объекта-плагина.
    /// </summary>
    public override DrawingVisual Visual
    {
        get
        {
            return _visual;
        }
    }

    /// <summary>
    /// Трансформер видео плагина
    /// </summary>
    public override IVideoTransformer VideoTransformer
    {
        get
        {
            return _transformer;
        }
    }

    /// <summary>
    /// Получаем конфиг.
    /// </summary>
    /// <param name="channelId">Номер камеры</param>      
    /// <returns>Конфиг</returns>
    private FishEyeVisualisatorSettings LoadSettings(Guid channelId)
    {
        FishEyeSettings channelSettings =
            (FishEyeSettings)_clientToolSet.ConfigReader.GetFullPluginSettingsForChannel(typeof(FishEyeAnalyst).GUID, channelId).channelSpecificSettings;

        // Если настроек нет - берутся настройки по умолчанию.
        channelSettings = channelSettings ?? FishEyeSettings.DefaultSettings();

        // Если центр обзора не задан - берется значение по умолчанию.
        if (channelSettings.ViewCenter == new Point(0, 0))
        {
            channelSettings.ViewCenter = FishEyeSettings.DefaultSettings().ViewCenter;
        }

        return new FishEyeVisualisatorSettings(channelSettings);
    }

    /// <summary>
    /// Получаем настройки конфигурации
    /// </summary>
    /// <param name="paramsRef">Параметр конфигурации</param>     
    /// <param name="channelId">Номер камеры</param>  
    /// <returns>Настройки конфигурации</returns>
    private FishEyeVisualisatorSettings GetSettings(object paramsRef, Guid channelId)
    {
        FishEyeVisualisatorSettings settings;

        // Settings already attached to the visualizer params keep the user's mode and view
        // choices, but radius and center are always refreshed from the channel configuration so
        // calibration changes apply.
        if (paramsRef is FishEyeVisualisatorSettings)
        {
            settings = (FishEyeVisualisatorSettings)paramsRef;

            // Радиус и центр берутся из сохраненной конфигурации
            FishEyeVisualisatorSettings savedSettings = LoadSettings(channelId);
            settings.PanoramaSettings.Radius = savedSettings.PanoramaSettings.Radius;
            settings.PtzSettings.Radius = savedSettings.PtzSettings.Radius;
            settings.QuadSettings.Radius = savedSettings.QuadSettings.Radius;
            settings.PanoramaSettings.Center = savedSettings.PanoramaSettings.Center;
            settings.PtzSettings.Center = savedSettings.PtzSettings.Center;
            settings.QuadSettings.Center = savedSettings.QuadSettings.Center;
        }
        else
        {
            settings = LoadSettings(channelId);

            // Storing the loaded object in ParamsRef lets the next Initialize on the same params
            // take the branch above and reuse it.
            _visualizerParams.ParamsRef = settings;
        }

        return settings;
    }

    /// <summary>
    /// Подписка на события клавиатуры, меню и конфигурации
    /// </summary>
    private void SubscribeEvents()
    {
        _visualizerSet.KeyboardListener.KeyDown += _keyboardHandler.HandleKeyEvent;
        _visualizerSet.KeyboardListener.KeyUp += _keyboardHandler.HandleKeyEvent;

        _menu.ModeChanged += OnModeChanged;
        _menu.JoysticksVisibleChanged += OnJoysticksVisibleChanged;
        _configurator.SettingsChanged += _transformer.UpdateSettings;
    }

    /// <summary>
    /// Изменение режима FishEye.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnModeChanged(object sender, EventArg<FishEyeVisMode> args)
    {
        var value = args.Value;

        // Repeated selection of the current mode is ignored, so the transformer, overlay and
        // configurator are not reset needlessly.
        if (_settings.Mode == value)
        {
            return;
        }

        _settings.Mode = value;
        _transformer.SetMode(value);
        _overlayController.SetMode(value);
        _configurator.OnModeChanged(value);
    }

    /// <summary>
    /// Показываем или скрываем виртуальные джойстики.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnJoysticksVisibleChanged(object sender, EventArg<bool> args)
    {
        var value = args.Value;

        // Unchanged visibility is ignored to avoid redundant overlay updates.
        if (_settings.IsJoysticsVisible == value)
        {
            return;
        }

        _settings.IsJoysticsVisible = value;
        _overlayController.SetJoysticksVisible(value);
    }

    #region Обработчики событий

    /// <summary>
    /// Обработка события канала.
    /// </summary>
    /// <param name="channelId">Идентификатор канала, на котором сработало событие</param>
    /// <param name="chEv">Событие</param>
    /// <param name="isAlarm">Флаг аварии</param>
    public override void ProcessEvent(Guid channelId, RealTimeFrameProviding.RawEvent chEv, bool isAlarm)
    {
    }

    /// <summary>
    /// Функция вызывается по таймеру.
    /// </summary>
    public override void OnTimer()
    {
    }

    #endregion

    /// <summary>
    /// Освобождение ресурсов.
    /// </summary>       
    public override void Release()
    {
        base.Release();

        // Each block checks for null so a second Release call, or one after a partial Initialize,
        // skips already released parts.
        if (_visualizerSet != null)
        {
            _visualizerSet.KeyboardListener.KeyDown -= _keyboardHandler.HandleKeyEvent;
            _visualizerSet.KeyboardListener.KeyUp -= _keyboardHandler.HandleKeyEvent;

            _visualizerSet = null;
        }

        if (_menu != null)
        {
            _menu.ModeChanged -= OnModeChanged;
            _menu.JoysticksVisibleChanged -= OnJoysticksVisibleChanged;
            _menu = null;
        }

        if (_configurator != null)
        {
            // Unsubscribed before disposal so the configurator can no longer push settings into
            // the transformer.
            _configurator.SettingsChanged -= _transformer.UpdateSettings;
            _configurator.Dispose();
            _configurator = null;
        }

        // Disposed last; engine resources are then freed in the background by the transformer.
        _transformer.Dispose();
    }

    public FishEyePluginVisualiser(Guid id) : base(id)
    {
    }
    protected override void ApplyDefaultMode()
    {
        //Запускаем плагин в Quad-режиме
        _menu.UpdateMenuChecks(FishEyeVisMode.QuadView);
        // Calling the handler directly applies the mode to all components, while UpdateMenuChecks
        // only updates the menu display.
        OnModeChanged(this, new EventArg<FishEyeVisMode>(FishEyeVisMode.QuadView));

        _menu.JoysticksVisible = true;
        // The handler is invoked directly so the overlay follows the menu flag set above.
        OnJoysticksVisibleChanged(this, new EventArg<bool>(true));
    }
}
