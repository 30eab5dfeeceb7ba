/// <summary>
/// Keeps a set of active warning kinds, keyed by status event type, and rebuilds WarningText from
/// the whole set on every status event. The module, engine and GPU events add their type and
/// nothing removes it. An FPS event adds or removes its type according to IsLow. ClearWarning only
/// blanks the text and leaves the set as it is, so the next UpdateWarnings brings the same messages
/// back.
/// </summary>
internal class WarningViewModel : GUISDK.Helpers.BaseViewModel
{
    readonly System.Collections.Generic.HashSet<System.Type> _activeWarnings;

    /// <summary>
    /// Latest FPS reading, kept so the low-FPS message can show it even when a later event does not
    /// carry it.
    /// </summary>
    string _fpsText;

    public WarningViewModel()
    {
        _activeWarnings = new System.Collections.Generic.HashSet<System.Type>();
    }

    public string WarningText
    {
        get { return NotifyPropertyGet( () => WarningText); }

        private set { NotifyPropertySet(() => WarningText, value); }
    }

    public void ClearWarning()
    {
        WarningText = string.Empty;
    }

    public void UpdateWarnings(Tracking.Common.Events.StatusEvents.StatusEvent statusEvent)
    {
        var eventType = statusEvent.GetType();

        if (statusEvent is Tracking.Common.Events.StatusEvents.ModuleNotInstalledEvent)
            if (!_activeWarnings.Contains(eventType)) _activeWarnings.Add(eventType);

        if (statusEvent is Tracking.Common.Events.StatusEvents.NnEngineNotInitializedEvent)
            if (!_activeWarnings.Contains(eventType)) _activeWarnings.Add(eventType);

        if (statusEvent is Tracking.Common.Events.StatusEvents.GpuNotWorkingEvent)
            if (!_activeWarnings.Contains(eventType)) _activeWarnings.Add(eventType);

        if (statusEvent is Tracking.Common.Events.StatusEvents.FpsEvent)
        {
            var fpsEvent = (Tracking.Common.Events.StatusEvents.FpsEvent) statusEvent;
            // F1 keeps one decimal in the current culture, for example 24.96 becomes "25.0".
            _fpsText = string.Format("{0:F1}", fpsEvent.Fps);
            
            // Unlike the other kinds, low FPS clears itself once an event reports a normal rate.
            if (fpsEvent.IsLow) _activeWarnings.Add(eventType); else
                _activeWarnings.Remove(eventType);
        }

        // Messages are appended in a fixed order (module, engine, GPU, FPS), each followed by a
        // newline. With no active warnings the text is empty.
        var warnings = string.Empty;

        if (_activeWarnings.Contains(typeof (Tracking.Common.Events.StatusEvents.ModuleNotInstalledEvent)))
            warnings += Localization.Strings.Plugins.NeuroLibFull + System.Environment.NewLine;

        if (_activeWarnings.Contains(typeof (Tracking.Common.Events.StatusEvents.NnEngineNotInitializedEvent)))
            warnings += string.Format("{0}{1}{2}", Localization.Strings.Tracker.Visualisator.NNEngineErrorHeader,
                System.Environment.NewLine, Localization.Strings.FaceRecognitionPlugin.Visualiser.NNEngineError) + System.Environment.NewLine;

        if (_activeWarnings.Contains(typeof (Tracking.Common.Events.StatusEvents.GpuNotWorkingEvent)))
            warnings += Localization.Strings.FaceRecognitionPlugin.Visualiser.GpuErrorHeader + System.Environment.NewLine;

        if (_activeWarnings.Contains(typeof (Tracking.Common.Events.StatusEvents.FpsEvent)))
            warnings += string.Format(Localization.Strings.Tracker.Visualisator.AlarmLowFpsMsg1, _fpsText) + System.Environment.NewLine;

        WarningText = warnings;
    }
}
