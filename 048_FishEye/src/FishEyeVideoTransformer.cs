using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.GUI;

using FishEye;
using FishEye.DewarpEngines;

/// <summary>
/// Трансформер кадров
/// </summary>
class FishEyeVideoTransformer : IDisposable, IVideoTransformer
{
    #region Члены класса

    /// <summary>
    /// Starts signalled so that disposal before any frame was processed releases immediately.
    /// </summary>
    private readonly System.Threading.ManualResetEvent _resourcesReleased;
    private const int ReleaseTimeoutMs = 15000;

    /// <summary>
    /// Набор настроек плагина
    /// </summary>
    private FishEyeVisualisatorSettings _settings;

    /// <summary>
    /// Текущий движок
    /// </summary>
    private DewarpEngine _currentEngine;

    /// <summary>
    /// Список алгоритмов
    /// </summary>
    private readonly List<DewarpEngine> _engines;

    /// <summary>
    /// Событие изменения настроек или режима.
    /// </summary>
    public event EventHandler SettingsChanged;

    /// <summary>
    /// Объект для синхронизации доступа к _currentEngine
    /// </summary>
    private readonly object _engineLock = new object();
    #endregion

    /// <summary>
    /// Конструктор трансформера
    /// </summary>
    /// <param name="settings">Набор настроек</param> 
    public FishEyeVideoTransformer(FishEyeVisualisatorSettings settings)
    {
        // Инициализация движков развертки 
        _settings = settings;

        // The order of this list is the mode lookup table used by SetMode; reordering it changes
        // which engine each mode selects.
        _engines = new List<DewarpEngine>
        {
            new PanoramaDewarpEngine(),
            new PtzDewarpEngine(),
            new QuadDewarpEngine()
        };

        // Each engine gets the initial settings; later settings changes reach TransformFrame
        // through _settings only.
        foreach (var engine in _engines)
        {
            engine.UpdateParams(_settings);
        }

        // По умолчанию - выключено
        _currentEngine = null;

        // Сделано для того, чтобы при вызове Dispose это значение можно было проверить для того, чтобы
        // узнать - отпущены ли ресурсы?
        _resourcesReleased = new System.Threading.ManualResetEvent(true);
    }

    /// <summary>
    /// Установка настроек плагина
    /// </summary>
    /// <param name="settings">Настройки плагина</param> 
    public void UpdateSettings(FishEyeVisualisatorSettings settings)
    {
        _settings = settings;

        // Handlers are raised synchronously on the caller's thread.
        if (SettingsChanged != null)
        {
            SettingsChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// Выбор движка
    /// </summary>
    /// <param name="mode">Режим FishEye</param>
    public void SetMode(FishEyeVisMode mode)
    {
        lock (_engineLock)
        {
            // Engines are indexed by mode minus one, so the enum order after Off must match the
            // list order: Panorama, Ptz, Quad.
            _currentEngine = mode == FishEyeVisMode.Off ? null : _engines[(int)mode - 1];
        }

        if (SettingsChanged != null)
        {
            SettingsChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// Трансформация кадра в развертку текущим движком.
    /// </summary>
    /// <param name="originalImage"> Оригинальный кадр</param>
    /// <param name="transformImage">Кадр, в который должна записаться развертка</param>   
    public VideoTransformerResult TransformFrame(IReferencedImage originalImage, IReferencedImage transformImage)
    {
        DewarpEngine cur_eng;

        lock (_engineLock)
        {
            cur_eng = _currentEngine;
            if (cur_eng != null)
            {
                _resourcesReleased.Reset();       // Сброс - не все ресурсы освобождены.
            }
        }

        // Если ни одна развертка не включена - ничего не делаем
        if (cur_eng == null)
        {
            // A false result tells the caller no transformed image was produced.
            return new VideoTransformerResult(false);
        }

        // Копия настроек для обработки кадра, т.к. они могут измениться в настройках плагина.
        FishEyeVisualisatorSettings visSettings = _settings;

        // The event is reset before processing and set after, so ReleaseEngines waits until no
        // frame is mid-processing before it releases engine handles. If ProcessFrame throws, Set
        // is skipped and the release waits the full timeout.
        DewarpProcessResult retVal = cur_eng.ProcessFrame(originalImage, transformImage, visSettings);
        _resourcesReleased.Set();      // Сообщаем о том, что ресурсы освобождены.

        return new VideoTransformerResult(retVal == DewarpProcessResult.Success);
    }

    /// <summary>
    /// Включен ли трансформер
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            lock (_engineLock)
            {
                return _currentEngine != null;
            }
        }
    }

    #region Реализация IDisposable

    /// <summary>
    /// Вызывается после окончания использования трансформера.
    /// Ресурсы движков освобождаются в фоне.
    /// </summary>
    public void Dispose()
    {
        // Clearing the engine first makes later TransformFrame calls return without processing, so
        // no new frame starts while handles are being released.
        lock (_engineLock)
        {
            _currentEngine = null; // Устанавливаем движок развертки в null чтобы избежать проблем со старыми видеопотоками.
        }
        // Release runs on the thread pool so Dispose does not block the caller while a frame
        // finishes.
        System.Threading.ThreadPool.QueueUserWorkItem((object state) => ReleaseEngines(state));
    }

    private void ReleaseEngines(object state)
    {
        try
        {
            // Waits up to 15000 ms for any running frame to finish; on timeout handles are left
            // unreleased and only a logged error remains.
            if (_resourcesReleased.WaitOne(ReleaseTimeoutMs))
            {
                _engines.ForEach(engine => engine.ReleaseHandle());
            }
            else
            {
                throw new System.TimeoutException("Не удалось дождаться завершения развертки FishEye. Ресурсы не освобождены.");
            }
        }
        catch (System.Exception exc)
        {
            // Exceptions are logged here because nothing on the pool thread would observe them.
            GUISDK.SdkGui.SdkGuiFabric.GetAlrMgrLogger().LogException(exc, "Ошибка при освобождении ресурсов развертки FishEye.");
        }
    }

    #endregion
}
