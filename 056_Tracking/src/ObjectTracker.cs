using System;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

/// <summary>
/// Трекер объектов.
/// </summary>
public class ObjectTracker
{
    /// <summary>
    /// Дескриптор канала в dll.
    /// </summary>
    private IntPtr _channelHandle;

    /// <summary>
    /// Настройки анализатора.
    /// </summary>
    private ChannelSettings _settings;

    /// <summary>
    /// Настройки переданы в канал.
    /// </summary>
    private bool _settingsApplied;

    private readonly TrackerType _type;

    /// <summary>
    /// Событие приема результата.
    /// </summary>
    public event RecogResultHandler ResultReady;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="settings">Общие настройки.</param>
    /// <param name="channelHandle">Дескриптор канала DLL.</param>
    /// <param name="type">Тип слежения</param>
    public ObjectTracker(ChannelSettings settings, IntPtr channelHandle, TrackerType type)
    {
        _channelHandle = channelHandle;
        PrevResult = null;
        _type = type;
        SetSettings(settings);
    }


    /// <summary>
    /// Ограничить значение диапазоном от 0 до 1.
    /// </summary>
    private static float ClampToUnit(float v)
    {
        if (v < 0)
            return 0;
        if (v > 1)
            return 1;
        return v;
    }


    /// <summary>
    /// Скорректировать настройки анализатора так, чтобы привести размеры объектов в соответствие с размерами,
    /// заданными в обнаружении.
    /// </summary>
    private void AdjustObjectSizes()
    {
        // Size adjustment applies only to the Ipt tracker with exactly one alert; otherwise
        // settings pass through unchanged.
        if (_type != TrackerType.Ipt)
            return;

        if (_settings == null ||
            _settings.Alerts == null ||
            _settings.Alerts.Count != 1)
            return;

        var item = _settings.Alerts[0];

        // Range is half the alert size up to 1.2 times it, clamped to [0, 1]. Example: ObjWidth_PC
        // 0.5 gives min 0.25 and max 0.6.
        _settings.MinIxObjWidth = ClampToUnit(item.ObjWidth_PC/2);
        _settings.MinIxObjHeight = ClampToUnit(item.ObjHeight_PC/2);

        _settings.MaxIxObjWidth = ClampToUnit(item.ObjWidth_PC*1.2f);
        _settings.MaxIxObjHeight = ClampToUnit(item.ObjHeight_PC*1.2f);
    }

    /// <summary>
    /// Обработка кадра.
    /// </summary>
    public void ProcessImage(
        RecogResult res,
        ref DetectionInfo info)
    {
        long time = info.timeStamp;

        // A new RecogResult is local only; the caller never sees it, but PrevResult and
        // ResultReady do.
        if (res == null)
        {
            res = new RecogResult(0, time);
        }

        // Settings are sent lazily on the first frame after SetSettings, because the wrapper needs
        // the frame width and height.
        if (!_settingsApplied)
        {
            // AdjustObjectSizes modifies the shared _settings object, so values returned by
            // GetSettings change too.
            AdjustObjectSizes();
            LibChannelParamWrapper wrapper = TrackerGeometry.GetWrapper(_settings, info.width,
                info.height, _type);
            NativeTracker2.SetParams(ref _channelHandle, wrapper);
            _settingsApplied = true;
        }

        // Ipt needs raw blobs on every frame, not only when the channel is closed.
        var needAllTracksRt = _type == TrackerType.Ipt;

        NativeTracker2.ProcessImage(ref _channelHandle, ref info, time, res, false,
            needAllTracksRt);
        PrevResult = res;

        if (ResultReady != null)
            ResultReady(res);
    }

    /// <summary>
    /// Задать настройки.
    /// </summary>
    public void SetSettings(ChannelSettings settings)
    {
        // The flag is reset before the new settings are stored; the next ProcessImage applies
        // them.
        _settingsApplied = false;
        _settings = settings;
    }

    /// <summary>
    /// Получить настройки.
    /// </summary>
    public ChannelSettings GetSettings()
    {
        return _settings;
    }

    /// <summary>
    /// Параметры фона (после события OnResult).
    /// </summary>
    public ChannelBackParams GetBackParam(int pyrNo)
    {
        var paramNative = new ChannelBackParams();
        paramNative.pyrNo = pyrNo;

        // The return code is ignored; on failure the struct comes back with only pyrNo set.
        NativeMethods.GetBackParams(ref _channelHandle, ref paramNative);

        return paramNative;
    }

    public RecogResult PrevResult { get; private set; }

    public const int UnsetValue = -1;

    /// <summary>
    /// Деактивация МД.
    /// </summary>
    public unsafe void ResetMotionZones()
    {
        // On a zero handle the call does nothing.
        if (_channelHandle != IntPtr.Zero)
        {
            NativeMethods.ResetMotionDetector(ref _channelHandle);

            var zone = new MDZoneInfo();
            // A 1x1 map with value 1 replaces the zone; the byte array is pinned only inside the
            // fixed block, so the library must not keep the pointer after SubmitMDZoneInfo
            // returns.
            fixed (byte* pointer = new byte[] {1})
            {
                zone.map = pointer;
                zone.mapWidth = 1;
                zone.mapHeight = 1;
                NativeMethods.SubmitMDZoneInfo(ref _channelHandle, ref zone);
            }
        }
    }
}
