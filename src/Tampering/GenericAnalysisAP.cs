/*
 * Checks each video frame for camera tampering by running a configured set of detectors and
 * turning their combined flags into on-screen, alert and clear events. Initialize reads the
 * channel's flags, or uses all types when none are saved, and packs the matching detectors into an
 * array. ProcessFrame skips a 15 s warm-up and flattens the motion map to a bool array. It then
 * ORs every detector's result and passes it to HandleAlert. HandleAlert compares the result with
 * the last reported flags and with timers to decide which events to raise. ShowSettings edits the
 * flags through a modal form.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using TamperingAlertEvent = Tampering.Common.TamperingAlertEvent;
using TamperingOnScreenEvent = Tampering.Common.TamperingOnScreenEvent;
using TamperingNoAlertEvent = Tampering.Common.TamperingNoAlertEvent;
using Tampering;

[PluginGUILocalizedName("Plugins.Tampering.TamperingPluginName")]
[System.Runtime.InteropServices.Guid("37EA4B56-949B-4AB7-B8A7-80EB116BF56D")]
public class TamperingAnalyser : VideoAnalyst
{
    #region Fields

    /// <summary>
    /// Initialize fills at most four of these five slots.
    /// </summary>
    private const int NUMBER_OF_TAMPERS = 5;
    /// <summary>
    /// 120 s: the minimum gap before known flags are alerted again, and the period after which the
    /// remembered flags are replaced.
    /// </summary>
    private const double BETWEEN_TAMPERING_ALERTS_MS = 120 * 1000;
    /// <summary>
    /// 10 s: the time that must pass since the last detection before a clear event may be raised.
    /// </summary>
    private const double BETWEEN_TAMPERINGS_MS = 10 * 1000;
    /// <summary>
    /// 15 s warm-up measured from _endTamperDetectedTime, during which frames are ignored.
    /// </summary>
    private const double NO_TAMPERING_DELAY_TIME_MS = 15 * 1000;

    #region Test Variables

    /// <summary>
    /// A row-major flattening of the motion map, reused across frames and only ever grown.
    /// </summary>
    private bool[] _boolMotionMap;

    #endregion

    /// <summary>
    /// Filled from index 0 by Initialize; unused slots stay null and ProcessFrame skips them.
    /// </summary>
    private readonly TamperingDetectorBase[] _tampers = new TamperingDetectorBase[NUMBER_OF_TAMPERS];

    /// <summary>
    /// -1 forces an allocation on the first frame, since any map size, even 0, is larger.
    /// </summary>
    private int _motionMapLength = -1;
    private TamperingType _tamperingsToDetect;
    /// <summary>
    /// The flags already alerted; HandleAlert uses them to tell new tamperings from ones already
    /// reported.
    /// </summary>
    private TamperingType _detectedTamperings;

    /// <summary>
    /// Local time of the last frame with any detection; it gates the clear event.
    /// </summary>
    private DateTime _tamperingDetectedTime;
    /// <summary>
    /// Local time of the last alert; it drives both the 120 s repeat and the 120 s reset.
    /// </summary>
    private DateTime _lastAlertSendedTime;
    /// <summary>
    /// UTC start of the warm-up window; only Initialize sets it, so frames are skipped for the
    /// first 15 s after initialization.
    /// </summary>
    private DateTime _endTamperDetectedTime;

    #endregion

    #region VideoAnalyst methods overrides

    /// <summary>
    /// Must run before ProcessFrame, which relies on the detectors and timestamps set here.
    /// </summary>
    public override void Initialize(Guid channelId, IPluginAnalystToolSet toolset, PluginEnvironment pluginEnvironment)
    {
        // The detector set below is built from the saved settings, or from TamperingType.All when
        // the channel has none.
        var settings = (TamperingSettings) pluginEnvironment.pluginSettings.channelSpecificSettings;
        // A saved object of another type makes this cast throw InvalidCastException.
        _tamperingsToDetect = settings?.Enum ?? TamperingType.All;

        // Next free slot. Detectors are packed from index 0 in the order below, which is also the
        // order ProcessFrame runs them.
        var tamperNum = 0;

        //всегда определяем расфокусировку
        if (IsTamperingEnabled(TamperingType.Defocusing, _tamperingsToDetect))
        {
            _tampers[tamperNum] = new GradientBlockDetector();
            tamperNum++;
        }

        if (IsTamperingEnabled(TamperingType.Lightering, _tamperingsToDetect))
        {
            _tampers[tamperNum] = new LighteringDetector();
            tamperNum++;
        }

        if (IsTamperingEnabled(TamperingType.CoveredCamera, _tamperingsToDetect))
        {
            _tampers[tamperNum] = new CoveredCameraDetector();
            tamperNum++;
        }

        if (IsTamperingEnabled(TamperingType.MovedCamera, _tamperingsToDetect))
        {
            _tampers[tamperNum] = new CameraMovementDetector();
            tamperNum++;
        }

        _detectedTamperings = TamperingType.None;
        // Both local-time stamps start now, so no clear event can come within 10 s and no reset
        // within 120 s of initialization.
        _tamperingDetectedTime = DateTime.Now;
        _lastAlertSendedTime = DateTime.Now;
        // Unlike the two stamps above, this one is UTC, because IsTheSameTime compares it with
        // DateTime.UtcNow.
        _endTamperDetectedTime = DateTime.UtcNow;

    }

    public override void ProcessFrame(ImageData frame, MotionMap motionMap, BackgroundImage backgroundImage)
    {
        try
        {
            // UTC is used only for the warm-up check; HandleAlert works in local time.
            var now = DateTime.UtcNow;

            //если нет карты движения или возникла проблема со старой, но кадр уже был отправлен в обработку - завершаем его обработку
            if (motionMap == null || motionMap.motionObjectMap == null || backgroundImage == null ||
                IsTheSameTime(now))
                return;

            // Must come before detection, because the detectors read the _boolMotionMap filled
            // here.
            ConvertMotionMapToBitArray(motionMap);

            //каждый вид порчи возвращает свой флаг, если он детектирован на текущем кадре
            //используем |=, т.е. если какая-то порча детектирована - генерим событие
            TamperingType detectionResult = TamperingType.None;

            // Every detector runs on each frame. If one returns Defocusing and another Lightering,
            // detectionResult becomes Defocusing|Lightering.
            foreach (var t in _tampers)
            {
                if (t != null)
                {
                    var detectedTamper = t.Detect(frame, backgroundImage, _boolMotionMap);
                    detectionResult |= detectedTamper;
                }
            }

            // Also called with None when nothing is found, so clear events and the periodic reset
            // can still happen.
            HandleAlert(detectionResult);
        }
        catch (System.Exception e)
        {
            // Exceptions from a detector or from raising an event are logged and the frame is
            // dropped; the next frame is processed normally.
            DiagnosticLog.LogError(e, "Ошибка при попытке обработать кадр");
        }
    }

    public override bool AllowsMultipleChannels => true;


    #endregion

    #region VideoAnalyst alert functions

    private bool IsTheSameTime(DateTime now)
    {
        // True within 15 s of _endTamperDetectedTime; for example, 9 s after it this returns true
        // and ProcessFrame returns early.
        return (now - _endTamperDetectedTime).TotalMilliseconds < NO_TAMPERING_DELAY_TIME_MS;
    }

    private void ConvertMotionMapToBitArray(MotionMap motionMap)
    {
        // Example: a 40 by 30 map gives 1200 entries.
        var length = motionMap.Height*motionMap.Width;

        // The array only grows; a smaller map reuses the larger array and fills just its first
        // Height*Width entries.
        if (length > _motionMapLength)
        {
            _motionMapLength = length;
            _boolMotionMap = new bool[_motionMapLength];
        }

        var index = 0;

        for (var i = 0; i < motionMap.Height; i++)
        {
            for (var j = 0; j < motionMap.Width; j++)
            {
                // Row-major order: cell [i, j] lands at i*Width + j, and any nonzero value counts
                // as motion.
                _boolMotionMap[index] = motionMap.motionObjectMap[i, j] != 0;
                index++;
            }
        }

    }

    /// <summary>
    /// Going by the code, this returns the detected text whenever t shares a flag with All, and the
    /// not-detected text only for None.
    /// </summary>
    private string GetTamperNotDetectedMessage(TamperingType t)
    {
        var message = new System.Text.StringBuilder();

        if (!IsTamperingEnabled(t, TamperingType.All))
        {
            message.Append(Localization.Strings.Plugins.Tampering.TamperingNotDetectedMessage);
        }
        else
        {
            message.Append(Localization.Strings.Plugins.Tampering.TamperingDetectedMessage);
        }

        return message.ToString();
    }

    /// <summary>
    /// Builds the localized "probable" word, a comma, and then the list of detected type names.
    /// </summary>
    private string GetTamperAlertMessage(TamperingType t)
    {
        var message = new System.Text.StringBuilder();

        message.Append(Localization.Strings.Plugins.Tampering.Probable);
        message.Append(", ");

        AddTamperingMessage(t, message);

        return message.ToString();
    }

    /// <summary>
    /// Names are appended in a fixed order (Defocusing, MovedCamera, Lightering, CoveredCamera,
    /// SwitchLight), whatever the flag order; each name gets a leading space, plus a comma before
    /// every name but the first.
    /// </summary>
    private void AddTamperingMessage(TamperingType t, System.Text.StringBuilder message)
    {
        var isAnyTamperDetected = false;

        if (IsTamperingEnabled(t, TamperingType.Defocusing))
        {
            isAnyTamperDetected = AddComma(message, isAnyTamperDetected);
            message.Append(Localization.Strings.Plugins.Tampering.DefocusingMessage);
        }

        if (IsTamperingEnabled(t, TamperingType.MovedCamera))
        {
            isAnyTamperDetected = AddComma(message, isAnyTamperDetected);
            message.Append(Localization.Strings.Plugins.Tampering.MovedCameraMessage);
        }

        if (IsTamperingEnabled(t, TamperingType.Lightering))
        {
            isAnyTamperDetected = AddComma(message, isAnyTamperDetected);
            message.Append(Localization.Strings.Plugins.Tampering.LighteringMessage);
        }

        if (IsTamperingEnabled(t, TamperingType.CoveredCamera))
        {
            isAnyTamperDetected = AddComma(message, isAnyTamperDetected);
            message.Append(Localization.Strings.Plugins.Tampering.CoveredCameraMessage);
        }

        if (IsTamperingEnabled(t, TamperingType.SwitchLight))
        {
            // This is the last item, so the returned flag is not kept.
            AddComma(message, isAnyTamperDetected);
            message.Append(Localization.Strings.Plugins.Tampering.SwitchLightMessage);
        }
    }

    /// <summary>
    /// Always returns true, so a caller can record that an item has been written.
    /// </summary>
    private bool AddComma(System.Text.StringBuilder message, bool isAnyTamperDetected)
    {
        if (isAnyTamperDetected)
            message.Append(",");
        message.Append(" ");

        return true;
    }

    private static bool IsTamperingEnabled(TamperingType tamperType, TamperingType tampersToDetect)
    {
        // True when the two flag sets share at least one bit. Argument order does not matter, so
        // the method also tests a result against All.
        return (tamperType & tampersToDetect) != TamperingType.None;
    }

    #endregion

    #region VideoAnalyst ui and settings

    public override void Dispose()
    {
    }

    public override PluginSettings ShowSettings(Guid channelId, ISettingsHost host, PluginSettings allChannelSettings)
    {
        // This is null when nothing has been saved for the channel.
        var channelSettings = (TamperingSettings) allChannelSettings.channelSpecificSettings;

        if (channelSettings == null)
        {
            channelSettings = new TamperingSettings { Enum = TamperingType.All };
        }

        // Owner is the application's active window, or null when there is no current application
        // or no active window.
        var settings = new TamperingSettingsForm(channelSettings.Enum)
        {
            Owner = System.Windows.Application.Current?.
                Windows.OfType<System.Windows.Window>().
                SingleOrDefault(x => x.IsActive)
        };

        // ShowDialog blocks until the form closes; Settings then holds the edited flags after OK,
        // or the incoming flags otherwise.
        settings.ShowDialog();
        channelSettings.Enum = settings.Settings;

        // Writes back even after Cancel, so a channel without saved settings ends up storing All.
        allChannelSettings.channelSpecificSettings = channelSettings;

        return allChannelSettings;
    }

    public override bool HasOwnSettingsForm => true;

    #endregion

    /// <summary>
    /// Example: with None remembered, a Defocusing frame raises an on-screen event and an alert,
    /// and remembers Defocusing. Later Defocusing frames raise only on-screen events until 120 s
    /// pass, while a Defocusing|Lightering frame alerts at once.
    /// </summary>
    private void HandleAlert(TamperingType detectionResult)
    {
        DateTime nowTime = DateTime.Now;
        DateTime lastAlertSended = _lastAlertSendedTime; // для потокобезопасности
        DateTime lastTamperCommented = _tamperingDetectedTime; // для потокобезопасности
        double msSinceLastAlert = GetElapsedMilliseconds(nowTime, lastAlertSended);
        double msSinceLastTamper = GetElapsedMilliseconds(nowTime, lastTamperCommented);
        bool isTamperingListDetect = IsTamperingEnabled(detectionResult, TamperingType.All);
        // True when the result holds a flag not already remembered. For example, with Defocusing
        // remembered, Defocusing|Lightering gives true and Defocusing gives false; None always
        // gives false.
        bool isTamperingsChanged = (detectionResult != (detectionResult & _detectedTamperings));
        // True whenever the result differs from the remembered flags. With no detection, this
        // means some flags are still remembered.
        bool isTamperingsEmpty = (detectionResult != _detectedTamperings);
        // Both timer tests use the stamps read above, so updates made later in this call do not
        // change them.
        bool sendNewAlert = msSinceLastAlert > BETWEEN_TAMPERING_ALERTS_MS;
        bool sendNewComment = msSinceLastTamper > BETWEEN_TAMPERINGS_MS;

        // Any detection refreshes the detection stamp and raises the on-screen event, with the
        // detected text, on every such frame.
        if (isTamperingListDetect)
        {
            _tamperingDetectedTime = DateTime.Now;

            var message = new TamperingOnScreenEvent(GetTamperNotDetectedMessage(detectionResult));
            GenerateEvent(message);
        }

        // && binds more loosely than &, so this reads: new flags, or known flags again once 120 s
        // have passed since the last alert.
        if (isTamperingsChanged || isTamperingListDetect && !isTamperingsChanged & sendNewAlert)
        {
            //анализируем случай тамперинг есть, но тип порчи из списка, оповещение нужно отправить
            _detectedTamperings |= detectionResult;
            _lastAlertSendedTime = DateTime.Now;

            // The alert carries the whole current result, not only the new flags, converted to the
            // Common enum type.
            TamperingAlertEvent evt = new TamperingAlertEvent(Localization.Strings.Plugins.Tampering.TamperingDetectedMessage, (Tampering.Common.TamperingType)detectionResult);
            GenerateEvent(evt, true);
        }

        // Raised on each frame with no detection while flags are still remembered and more than 10
        // s have passed since the last detection.
        if (!isTamperingListDetect & isTamperingsEmpty & sendNewComment)
        {
            //, анализируем случай тамперинга нет, но предыдущий отличается от None, оповещение нужно снять

            //и комментарий можно обнулить
            var message = new TamperingNoAlertEvent(GetTamperNotDetectedMessage(detectionResult));
            GenerateEvent(message);
        }

        // Every 120 s the remembered flags are replaced by this frame's result, so tamperings that
        // stopped can be alerted again. This also runs when the alert above fired, stamping the
        // time a second time.
        if (sendNewAlert)
        {
            //тампер есть, но тип тампера и эвент тревоги уже отправлен
            _detectedTamperings = detectionResult;
            _lastAlertSendedTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Positive when since is earlier than now.
    /// </summary>
    private double GetElapsedMilliseconds(DateTime now, DateTime since)
    {
        return (now - since).TotalMilliseconds;
    }
}

namespace Tampering
{
    /// <summary>
    /// Instances of this class are stored in channelSpecificSettings by ShowSettings.
    /// </summary>
    [System.Serializable]
    public class TamperingSettings
    {
        /// <summary>
        /// The set of tamperings to detect; Initialize reads it and ShowSettings edits it.
        /// </summary>
        public Tampering.TamperingType Enum;

        public TamperingSettings()
        {
            // A new object selects every type, matching the fallback used when no settings are
            // saved.
            Enum = TamperingType.All;
        }
    }
}
