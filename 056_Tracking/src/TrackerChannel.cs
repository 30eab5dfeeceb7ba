using System;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Analysis;

/// <summary>
/// Holds one native channel handle together with its settings and applies the settings lazily on
/// the next frame.
/// </summary>
public class TrackerChannel
{
    private IntPtr _handle;

    private ChannelSettings _settings;
    //данный флаг заставляет поток провести инициализацию при первом использовании
    private bool _needInit;

    private readonly TrackerType _type;

    /// <summary>
    /// TrackerType может использоваться для различных настроек параметров по умолчанию.
    /// </summary>
    /// <param name="settings">Настройки алгоритма</param>
    /// <param name="channelHandle">Дескриптор канала</param>
    /// <param name="type">type может использоваться для различных настроек параметров по умолчанию</param>
    public TrackerChannel(ChannelSettings settings, IntPtr channelHandle,
        TrackerType type)
    {
        // The handle is taken as given; this class neither creates nor frees it.
        _handle = channelHandle;
        PrevResult = null;
        _type = type;
        SetSettings(settings);
    }

    /// <summary>
    /// Limits a fraction to the range 0..1.
    /// </summary>
    private static float Clamp01(float value)
    {
        if (value < 0.0f)
            return 0.0f;
        else if (value > 1.0f)
            return 1.0f;
        return value;
    }
    // Корректирует настройки, если заполнены стандартные настройки обхода ложных объектов.
    // Если ручные настройки не совпадают с настойками обхода ложных объектов (обычно не совпадают).
    private void AdjustSettings()
    {
        // Applies only to the hardware tracker, and only when exactly one alert is configured.
        if (_type != TrackerType.Hardware) return;
        if (_settings != null && _settings.Alerts != null && _settings.Alerts.Count == 1)
        {
            AlertSettings sett = _settings.Alerts[0];
            // Derives size limits from the alert size, e.g. a 0.3 width gives a minimum of 0.15
            // and a maximum of 0.36, clamped to 0..1.
            _settings.MinIxObjWidth = Clamp01(sett.ObjWidth_PC / 2.0f);
            _settings.MinIxObjHeight = Clamp01(sett.ObjHeight_PC / 2.0f);
            _settings.MaxIxObjWidth = Clamp01(sett.ObjWidth_PC * 1.2f);
            _settings.MaxIxObjHeight = Clamp01(sett.ObjHeight_PC * 1.2f);
        }
    }
    public event RecogResultHandler ResultReady;
    /// <summary>
    /// Обработка изображения.
    /// </summary>
    /// <param name="res">Результат алгоритма</param>
    /// <param name="info">Информация об изображении</param>
    public void ProcessImage(RecogResult res, ref DetectionInfo info)
    {
        long timeStamp = info.timeStamp;
        if (res == null)
        {
            res = new RecogResult(0, timeStamp);
        }
        // Despite its name, _needInit becomes true once parameters have been sent; SetSettings
        // clears it so new settings are applied on the next frame with that frame's size.
        if (!_needInit)
        {
            AdjustSettings();
            LibChannelParamWrapper wrapper = CoordinateConverter.GetWrapper(_settings,
                info.width, info.height, _type);
            ChannelInterop.SetParams(ref _handle, wrapper);
            _needInit = true;
        }
        // Full raw tracks are requested in real time only for the hardware tracker.
        bool isHardware = _type == TrackerType.Hardware;
        ChannelInterop.ProcessImage(ref _handle, ref info, timeStamp,
            res, false, isHardware);
        PrevResult = res;
        // The handler is invoked synchronously on the thread that processes the frame.
        if (ResultReady != null) ResultReady(res);
    }
    public void SetSettings(ChannelSettings settings)
    {
        // Clearing the flag makes the next ProcessImage push these settings to the native channel.
        _needInit = false;
        this._settings = settings;
    }
    public ChannelSettings GetSettings()
    {
        return _settings;
    }

    /// <summary>
    /// Установка BLOB-ов, которые появляются на одном месте
    /// </summary>
    /// <param name="pyrNo">Уровень пирамиды</param>
    public ChannelBackParams GetBackParam(int pyrNo)
    {
        var opt = new ChannelBackParams()
        {
            pyrNo = pyrNo
        };
        NativeRcore.ReadBackParams(ref _handle, ref opt);
        return opt;
    }

    /// <summary>
    /// Результат обработки предыдущего изображения.
    /// </summary>
    public RecogResult PrevResult { get; private set; }

    /// <summary>
    /// Resets motion detection state.
    /// </summary>
    public unsafe void ResetMotionDetectionState()
    {
        // Skipped for a zero handle; otherwise the motion state is reset and the zone map is set
        // to a single 1x1 cell with value 1.
        if (_handle != IntPtr.Zero)
        {
            NativeRcore.ResetMotionDetection(ref _handle);
            MDZoneInfo zu = new MDZoneInfo();
            byte[] map = new byte[1] { 1 };
            zu.mapWidth = 1;
            zu.mapHeight = 1;
            // The array is pinned only for the duration of the native call, so the native side
            // must not keep the pointer afterwards.
            fixed (byte* p = map)
            {
                zu.map = p;
                NativeRcore.SetMotionZoneMap(
                                 ref _handle,
                                 ref zu);
            }
        }
    }

    public const int InvalidIndex = -1;
}
