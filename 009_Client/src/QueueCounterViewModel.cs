/*
 * Backs a dialog for editing a channel's queue detection zones. The constructor turns settings
 * into one zone view model per zone; the editor then reads and writes contours through ZonesList
 * and adds or removes zones, and BuildChannelSettings turns the zones back into settings. A
 * background server query sets ErrorMessage and IsErrorOccured, and an OK close is blocked while
 * any zone outline is too small.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using System.ComponentModel;
using System.Diagnostics;
using Gardalor;
using Gardalor.Analysis;
using Localization;
using QueueCounter.Common;
using static PluginContext;
using Strings = Localization.Strings;

internal class QueueCounterViewModel : BaseViewModel
{
    private readonly ObservableCollection<QueueZoneViewModel> _zones;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Guid _channelId;
    private int _selectedZoneIndex;
    private string _errorMessage;
    private bool _isErrorOccured;
    private readonly ISettingsHost _settingsHost;
    public Guid ChannelId
    {
        get
        {
            return _channelId;
        }
    }
    /// <summary>
    /// A null settings object falls back to the defaults, otherwise a new one is built from it. The
    /// module check is started but not awaited, so the error properties are filled in later; its
    /// own catch keeps failures out of the constructor.
    /// </summary>
    public QueueCounterViewModel(ChannelSpecificSettings settings, Guid channelId, ISettingsHost settingsHost)
    {
        _settingsHost = settingsHost;
        settings = settings == null
        ? ChannelSpecificSettings.GetDefaultSettings()
        : new ChannelSpecificSettings(settings);
        _zones = new ObservableCollection<QueueZoneViewModel>();
        foreach (QueueDetectionZone zone in settings.DetectionZones)
        {
            QueueZoneViewModel zoneViewModel = new QueueZoneViewModel(zone);
            _zones.Add(zoneViewModel);
        }
        _channelId = channelId;
        CheckModuleStateAsync();
    }
    public string ErrorMessage
    {
        get
        {
            return _errorMessage;
        }
        set
        {
            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
        }
    }
    public bool IsErrorOccured
    {
        get
        {
            return _isErrorOccured;
        }
        private set
        {
            _isErrorOccured = value;
            OnPropertyChanged(nameof(IsErrorOccured));
        }
    }
    /// <summary>
    /// Reads or replaces the zone at SelectedZoneIndex; with no zones or an index past the end, the
    /// indexer throws.
    /// </summary>
    public QueueZoneViewModel SelectedZone
    {
        get
        {
            return _zones[SelectedZoneIndex];
        }
        set
        {
            _zones[SelectedZoneIndex] = value;
            OnPropertyChanged(nameof(SelectedZone));
        }
    }
    public int SelectedZoneIndex
    {
        get
        {
            return _selectedZoneIndex;
        }
        set
        {
            // SelectedZone depends on the index, so a change notifies both; setting the same index
            // notifies neither.
            if (_selectedZoneIndex == value)
                return;
            _selectedZoneIndex = value;
            OnPropertyChanged(nameof(SelectedZoneIndex));
            OnPropertyChanged(nameof(SelectedZone));
        }
    }
    /// <summary>
    /// Runs the blocking server query as a long-running task so the caller is not held up; any
    /// exception is logged and reported as null.
    /// </summary>
    private async Task<bool?> GetServerInfoAsync()
    {
        try
        {
            Task<bool?> serverAvailabilityTask = new Task<bool?>(GetServerInfo, TaskCreationOptions.LongRunning);
            serverAvailabilityTask.Start();
            var serverAvailabilityResult = await serverAvailabilityTask;
            return serverAvailabilityResult;
        }
        catch (Exception ex)
        {
            PluginLogger.LogException2(ex, "Queue Counter. Failed to recieve data from server.");
            return null;
        }
    }
    private bool? GetServerInfo()
    {
        // The as cast yields null when the host returns null or anything that is not a boolean.
        return _settingsHost.GetAdditionalInfoFromServer() as bool?;
    }
    private async Task CheckModuleStateAsync()
    {
        try
        {
            var activeMode = await GetServerInfoAsync();
            // True clears the error, false shows the full-library message with the flag set, and
            // null (no usable reply) shows the connection error followed by the server URL.
            if (activeMode.HasValue)
            {
                IsErrorOccured = false;
                if (activeMode.Value)
                ErrorMessage = string.Empty;
                else
                {
                    ErrorMessage = $"{Strings.Plugins.NeuroLibFull}";
                    IsErrorOccured = true;
                }
            }
            else
            {
                IsErrorOccured = true;
                ErrorMessage = $"{Strings.Plugins.ServerConnectionError} {_settingsHost.ServerUrl}";
            }
        }
        catch (Exception ex)
        {
            PluginLogger.LogException2(ex, "Queue Counter. Failed to check module state.");
        }
    }
    public ObservableCollection<ZonePolygon> ZonesList
    {
        get
        {
            // Rebuilt on every read from the zones' contours in zone order, which is why zone
            // edits raise a ZonesList notification.
            ObservableCollection<ZonePolygon> resultList = new ObservableCollection<ZonePolygon>();
            foreach (var itemZone in _zones)
            {
                resultList.Add(itemZone.Contour);
            }
            return resultList;
        }
        set
        {
            // Each polygon replaces the contour of the first zone whose Id equals the polygon's
            // Id; polygons with no matching zone are ignored.
            foreach (var itemPolygon in value)
            {
                foreach (var itemZone in _zones)
                {
                    if (itemZone.Id.Equals(itemPolygon.Id))
                    {
                        int index = _zones.IndexOf(itemZone);
                        _zones[index].Contour = itemPolygon;
                        break;
                    }
                }
            }
        }
    }
    public ChannelSpecificSettings BuildChannelSettings()
    {
        // Snapshot of every zone in current order: contour, smoothing, sensitivity, limit and
        // alert flag.
        List<QueueDetectionZone> settingsZones = new List<QueueDetectionZone>();
        foreach (QueueZoneViewModel viewModel in _zones)
        {
            var detectionZone = new QueueDetectionZone(viewModel.Id, viewModel.Contour, viewModel.SmoothingModeValue, viewModel.SensitivityValue, viewModel.MaxAllowedCount, viewModel.ShouldAlertOnMaxCount);
            settingsZones.Add(detectionZone);
        }
        return new ChannelSpecificSettings(settingsZones);
    }
    public void OnAddNewZoneAction(ZonePolygon newZonePolygon)
    {
        // New zones copy sensitivity, smoothing, limit and alert flag from the last zone and get a
        // fresh Guid; Last throws on an empty collection.
        var lastViewModelInList = _zones.Last();
        var zoneSensitivity = lastViewModelInList.SensitivityValue;
        var zoneSmoothingLevel = lastViewModelInList.SmoothingModeValue;
        var maxCount = lastViewModelInList.MaxAllowedCount;
        var shouldAlertOnMaxCount = lastViewModelInList.ShouldAlertOnMaxCount;
        var newViewModel = new QueueZoneViewModel(Guid.NewGuid(), newZonePolygon, zoneSmoothingLevel, zoneSensitivity, maxCount, shouldAlertOnMaxCount);
        _zones.Add(newViewModel);
        OnPropertyChanged(nameof(ZonesList));
    }
    public void RemoveZoneById(Guid zoneId)
    {
        // Only the first zone with a matching contour Id is removed; the break also stops the lazy
        // Where from enumerating the just-changed collection, which would throw.
        foreach (QueueZoneViewModel zone in _zones.Where(item => item.Contour.Id.Equals(zoneId)))
        {
            _zones.Remove(zone);
            break;
        }
        OnPropertyChanged(nameof(ZonesList));
    }
    public void OnWindowClosing(object sender, CancelEventArgs e)
    {
        // Checks run only for a Window closing with DialogResult true; other closes pass straight
        // through.
        if (!(sender is Window dialog) || (dialog.DialogResult != true))
        {
            return;
        }
        // Closing proceeds only if every zone passes the size check; otherwise the warning shows
        // and e.Cancel keeps the dialog open.
        bool isAnyZonePolygonNotEmpty = _zones.All(zone => IsPolygonLargeEnough(zone.Contour.Points));
        if (isAnyZonePolygonNotEmpty)
        {
            return;
        }
        McMessageBox.Show(dialog, Strings.Plugins.QueueCounter.GUI.EmptyZoneWarningMessage, Strings.GUI.GUIcommon.InformationTitle, McMessageBoxButton.OK, MessageBoxType.Information);
        e.Cancel = true;
    }
    /// <summary>
    /// Compares the bounding-box area of the points with 0.005. Example: (0.1,0.2), (0.3,0.2),
    /// (0.3,0.25) span 0.2 by 0.05, area 0.01, so they pass; a 0.05 by 0.05 box gives 0.0025 and
    /// fails.
    /// </summary>
    private static bool IsPolygonLargeEnough(IEnumerable<Point> points)
    {
        const double minimalPolygonSideSize = 0.005;
        double minimalPointX = 1, minimalPointY = 1;
        double maximumPointX = 0, maximumPointY = 0;
        // As named, maximumPointX tracks the largest Y and maximumPointY the largest X; the spans
        // below pair them accordingly.
        foreach (Point point in points)
        {
            if (point.Y < minimalPointY)
            {
                minimalPointY = point.Y;
            }
            if (point.Y > maximumPointX)
            {
                maximumPointX = point.Y;
            }
            if (point.X < minimalPointX)
            {
                minimalPointX = point.X;
            }
            if (point.X > maximumPointY)
            {
                maximumPointY = point.X;
            }
        }
        var pointsDifferenceY = maximumPointX - minimalPointY;
        var pointsDifferenceX = maximumPointY - minimalPointX;
        return (pointsDifferenceY * pointsDifferenceX) > minimalPolygonSideSize;
    }
}
