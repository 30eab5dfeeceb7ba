/*
 * Lets the user edit abandoned-object settings for one channel: scene quality, sensitivity and
 * performance mode lists, the alarm delay, the object size limits and a single detection zone. The
 * window binds to itself, and edits write straight into the settings object passed to the
 * constructor, so the caller sees them through Settings. The constructor gives the settings a zone
 * when there is none, then picks the listed delay closest to the stored one. The size and zone
 * buttons each open a modal editor and copy its result back only when the dialog returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GUISDK;
using GUISDK.Controls;
using AbandonedObject.Common;
using Localization;
using Strings = Localization.Strings;


public partial class AbandonedObjectClientSettingsWindow: Window
{
    private readonly Dictionary<string, TimeSpan> _detectionTimes;

    private string _selectedTime;

    private readonly bool _zoneExisted;

    private readonly AbandonedObjectSettings _settings;

    private IList _sceneQualities;

    private IList _sensitivities;

    private IList _perfModes;

    /// <summary>
    /// False when the settings arrived without a zone and the constructor created an empty one.
    /// </summary>
    public bool ZoneExisted
    {
        get { return _zoneExisted; }
    }

    public AbandonedObjectSettings Settings
    {
        get { return _settings; }
    }

    public IList SceneQualities
    {
        get { return _sceneQualities; }
        private set { _sceneQualities = value; }
    }

    public IList Sensitivities
    {
        get { return _sensitivities; }
        private set { _sensitivities = value; }
    }

    public IList PerfModes
    {
        get { return _perfModes; }
        private set { _perfModes = value; }
    }

    /// <summary>
    /// Builds a new list of the localized delay labels on every read.
    /// </summary>
    public IList DetectionTimes
    {
        get { return _detectionTimes.Keys.ToList(); }
    }

    public string SelectedTime
    {
        get => _selectedTime;
        // Throws KeyNotFoundException for a label not in the table, and is the only place that
        // writes the chosen delay into Settings.AlarmTime.
        set
        {
            _selectedTime = value;
            Settings.AlarmTime = _detectionTimes[_selectedTime];
        }
    }

    private readonly Guid _channelId;

    public AbandonedObjectClientSettingsWindow(Guid channelId, AbandonedObjectSettings settings)
    {
        _channelId = channelId;
        InitializeComponent();
        InitializeLists();
        _settings = settings;
        DataContext = this;
        // Labels are localized strings used as keys, so two equal labels would make Add throw
        // ArgumentException.
        _detectionTimes = new Dictionary<string, TimeSpan>();
        _zoneExisted = true;
        if (Settings.Zone == null)
        {
            Settings.Zone = new ZoneBase();
            _zoneExisted = false;
        }
        _detectionTimes.Add(Strings.Plugins.AbandonedObject.DetectionTme30sec, new TimeSpan(0, 0, 30));
        _detectionTimes.Add(Strings.Plugins.AbandonedObject.DetectionTme1min, new TimeSpan(0, 0, 60));
        _detectionTimes.Add(Strings.Plugins.AbandonedObject.DetectionTme1halfmin, new TimeSpan(0, 0, 90));
        _detectionTimes.Add(Strings.Plugins.AbandonedObject.DetectionTme2min, new TimeSpan(0, 0, 120));
        _detectionTimes.Add(Strings.Plugins.AbandonedObject.DetectionTme3min, new TimeSpan(0, 0, 180));
        _detectionTimes.Add(Strings.Plugins.AbandonedObject.DetectionTme5min, new TimeSpan(0, 0, 300));
        _detectionTimes.Add(Strings.Plugins.AbandonedObject.DetectionTme10min, new TimeSpan(0, 0, 600));
        // Sets the field directly, not the property, so a stored delay that matches no entry stays
        // unchanged in Settings until the user picks one.
        var minDifference = TimeSpan.MaxValue.TotalSeconds;
        var closestKey = "";
        _selectedTime = "";
        foreach (string key in _detectionTimes.Keys)
        {
            TimeSpan time = _detectionTimes[key];
            // An exact match ends the search; otherwise the smallest absolute gap wins and ties
            // keep the key met first, so a stored 100 seconds gives gaps of 70, 40, 10, 20 and
            // more, and the 90 second label is chosen.
            if (Settings.AlarmTime == time)
            {
                _selectedTime = key;
                break;
            }
            var difference = Math.Abs((Settings.AlarmTime - time).TotalSeconds);
            if (difference < minDifference)
            {
                minDifference = difference;
                closestKey = key;
            }
        }
        if (_selectedTime == "")
        {
            _selectedTime = closestKey;
        }
    }

    private void InitializeLists()
    {
        SceneQualities = GetEnumValues(typeof(SceneQuality));
        Sensitivities = GetEnumValues(typeof(DetectionSensitivity));
        PerfModes = GetEnumValues(typeof(PerfMode));
    }

    private void OnSizeButtonClick(object sender, RoutedEventArgs args)
    {
        // The editor works on copies of the current rectangles, so cancelling leaves the settings
        // unchanged.
        var editor = new MinMaxSizeEditor(_channelId, 640, 480, new Rect(Settings.MinObjectSizeRect.X, Settings.MinObjectSizeRect.Y, Settings.MinObjectSizeRect.Width, Settings.MinObjectSizeRect.Height), new Rect(Settings.MaxObjectSizeRect.X, Settings.MaxObjectSizeRect.Y, Settings.MaxObjectSizeRect.Width, Settings.MaxObjectSizeRect.Height));
        var dialog = new DialogWindow(this, Strings.Plugins.AbandonedObject.SizeWindowTitle, editor);
        bool? result = dialog.ShowDialog();
        if (result == true)
        {
            Settings.MinObjectSizeRect = new Rect(editor.RelativeRectMin.X, editor.RelativeRectMin.Y, editor.RelativeRectMin.Width, editor.RelativeRectMin.Height);
            Settings.MaxObjectSizeRect = new Rect(editor.RelativeRectMax.X, editor.RelativeRectMax.Y, editor.RelativeRectMax.Width, editor.RelativeRectMax.Height);
        }
    }

    private void OnZoneButtonClick(object sender, RoutedEventArgs args)
    {
        // The using block disposes the zone editor after the dialog closes, whatever the result.
        using (var editor = new ZoneEditorBrush())
        {
            editor.MaxZoneCount = 1;
            editor.Width = 410;
            // Safe to read Settings.Zone here because the constructor always leaves a zone in
            // place; the editor gets a new zone built from its map.
            var zone = new ZoneBase(Settings.Zone.Map);
            var zones = new System.Collections.ObjectModel.Collection<ZoneBase> {zone};
            editor.Initialize(_channelId, zones);
            var dialog = new DialogWindow(this, Strings.Plugins.AbandonedObject.ZoneWindowTitle, editor);
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                IList<ZoneBase> zoneList = editor.ZoneList;
                // Confirming with no zone drawn keeps the previous zone.
                if (zoneList == null || zoneList.Count == 0)
                {
                    return;
                }
                // Only the first zone is taken, matching the limit of one zone set on the editor.
                Settings.Zone = new ZoneBase(zoneList[0].Map);
            }
        }
    }

    /// <summary>
    /// Boxes each value of the enum into a list of objects, in the order that Enum.GetValues
    /// returns, for binding to selection controls.
    /// </summary>
    private static IList GetEnumValues(Type enumType)
    {
        var values = new List<object>();
        Array enumValues = Enum.GetValues(enumType);
        for (int count = enumValues.Length, index = 0; index < count; index++)
        {
            values.Add(enumValues.GetValue(index));
        }
        return values;
    }
}
