/*
 * Edits one channel's alert settings for a view. Each stored alert is wrapped in an editable item,
 * the list as a whole is kept valid or invalid, and a settings object is rebuilt on demand. Every
 * item added is subscribed to its change event, so each edit re-runs validation. The add and
 * delete commands keep that subscription, the selection and the validation in step. Construction
 * also starts a background query to the settings host and turns the returned code into error flags
 * and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Gardalor;
using Gardalor.Localization;
using Gardalor.GUI;
using GUISDK;
using HardHatDetection.Common;
using CommonTools.Algorithms.Tracking;
using GUISDK.Helpers;
using RelayCommand = GUISDK.Controls.RelayCommand;
using AlertEdit = AlertZoneDetails;

using Strings = Localization.Strings;
using System.Collections.ObjectModel;
using System.Drawing;

class AlertSettingsViewModel : BaseViewModel
{
    readonly Gardalor.Analysis.ISettingsHost _settingsHost;

    readonly Guid _channelId;
    readonly ICommand _addLineAlertCommand;
    readonly ICommand _addZoneAlertCommand;
    readonly ICommand _deleteAlertCommand;
    readonly ObservableCollection<AlertEdit> _alerts;

    public AlertSettingsViewModel(Guid channelId, ChannelSpecificSettings settings, Gardalor.Analysis.ISettingsHost settingsHost)
    {
        _settingsHost = settingsHost;
        var alerts = new List<AlertEdit>();
        foreach (var alert in settings.AlertInfos)
        {
            var alertEdit = new AlertEdit(alert);
            alertEdit.PropertyChanged += OnAlertEditPropertyChanged;
            alerts.Add(alertEdit);
        }
        // When the stored settings hold no alerts, one default item is added, so the list starts
        // with at least one entry.
        if (!alerts.Any())
        {
            var alertEdit = new AlertEdit();
            alertEdit.PropertyChanged += OnAlertEditPropertyChanged;
            alerts.Add(alertEdit);
        }
        _alerts = new ObservableCollection<AlertEdit>(alerts);
        ValidateAlerts();
        // The setter copies the value into every item in Alerts, so this must run after _alerts is
        // assigned, or it would dereference null.
        UseAdvancedTracking = settings.UseAdvancedTracking;
        _channelId = channelId;
        MinObjectSize = settings.MinObjectSize;
        MaxObjectSize = settings.MaxObjectSize;
        DetectionZone = settings.Zone == null ? new ZoneBase() : new ZoneBase(settings.Zone.Map);
        // Not awaited: the constructor returns while the query runs, and the error properties are
        // set later when it completes. Exceptions are caught and logged inside.
        AcquireFromServer();

        _addLineAlertCommand = new RelayCommand(AddLineAlert);
        _addZoneAlertCommand = new RelayCommand(AddZoneAlert);
        _deleteAlertCommand = new RelayCommand(DeleteAlert);

        SelectedAlert = _alerts.FirstOrDefault();
    }

    public Guid ChannelId { get { return _channelId; } }

    public ICommand AddLineAlertCommand { get { return _addLineAlertCommand; } }

    public ICommand AddZoneAlertCommand { get { return _addZoneAlertCommand; } }

    public ICommand DeleteAlertCommand { get { return _deleteAlertCommand; } }

    public AlertEdit SelectedAlert
    {
        get { return NotifyPropertyGet(() => SelectedAlert); }
        set { NotifyPropertySet(() => SelectedAlert, value); }
    }

    public string ErrorMessage
    {
        get { return NotifyPropertyGet(() => ErrorMessage); }
        private set { NotifyPropertySet(() => ErrorMessage, value); }
    }

    public bool ErrorOccurred
    {
        get { return NotifyPropertyGet(() => ErrorOccurred); }
        set { NotifyPropertySet(() => ErrorOccurred, value); }
    }

    public bool GpuErrorOccurred
    {
        get { return NotifyPropertyGet(() => GpuErrorOccurred); }
        set { NotifyPropertySet(() => GpuErrorOccurred, value); }
    }

    public ObservableCollection<AlertEdit> Alerts { get { return _alerts; } }

    public bool UseAdvancedTracking
    {
        get { return NotifyPropertyGet(() => UseAdvancedTracking); }
        set
        {
            NotifyPropertySet(() => UseAdvancedTracking, value);
            // Only items already in the list get the value here; items created later copy it in
            // NewAlert.
            foreach (var alert in Alerts) { alert.UseAdvancedTracking = UseAdvancedTracking; }
        }
    }

    public System.Windows.Rect MinObjectSize
    {
        get { return NotifyPropertyGet(() => MinObjectSize); }
        set { NotifyPropertySet(() => MinObjectSize, value); }
    }

    public System.Windows.Rect MaxObjectSize
    {
        get { return NotifyPropertyGet(() => MaxObjectSize); }
        set { NotifyPropertySet(() => MaxObjectSize, value); }
    }

    public ZoneBase DetectionZone { get; set; }

    public ChannelSpecificSettings BuildChannelSettings()
    {
        // Each item is converted with ToAlertInfo in list order, along with the size limits, zone
        // and tracking flag.
        return new ChannelSpecificSettings(Alerts.Select(vm => vm.ToAlertInfo()).ToList(),
            MinObjectSize, MaxObjectSize, DetectionZone, UseAdvancedTracking);
    }

    void OnAlertEditPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        ValidateAlerts();
    }

    void ValidateAlerts()
    {
        // The list counts as valid only when it is non-empty and every item reports valid. An
        // empty list fails too and shows the count hint.
        if (Alerts.Any() && Alerts.All(a => a.AreAllPropertiesValid))
            MarkPropertyValid(() => Alerts);
        else
            MarkPropertyInvalid(() => Alerts, Strings.Plugins.HardHatDetection.AlertsCountHint);
    }

    void NewAlert(AlertZoneType zoneType)
    {
        var zone = new AlertZone(zoneType);
        var colors = new List<Color> { Color.White };
        // A new item starts with a single white color and a zone of the requested type, and
        // inherits the current tracking option.
        var alertEdit = new AlertEdit(new AlertInfo(true, false, false, colors, zone)) { UseAdvancedTracking = UseAdvancedTracking };
        // The default name is made distinct from the existing item names, using " {0}" as the
        // suffix format.
        alertEdit.Name = UniqueNameGenerator.GenerateUniqueName(alertEdit.Name, Alerts.Select(alert => alert.Name), " {0}");
        alertEdit.PropertyChanged += OnAlertEditPropertyChanged;
        Alerts.Add(alertEdit);
        // The new item is at the end of the list, so it becomes the selection.
        SelectedAlert = Alerts.LastOrDefault();
        ValidateAlerts();
    }

    void AddLineAlert(object notUsed)
    {
        NewAlert(AlertZoneType.LineIntersection);
    }

    void AddZoneAlert(object notUsed)
    {
        NewAlert(AlertZoneType.MovingInZone);
    }

    void DeleteAlert(object notUsed)
    {
        if (SelectedAlert == null || !Alerts.Any())
            return;
        var selectedIndex = Alerts.IndexOf(SelectedAlert);
        // Unsubscribe before removal so that the removed item no longer triggers validation.
        SelectedAlert.PropertyChanged -= OnAlertEditPropertyChanged;
        Alerts.Remove(SelectedAlert);
        // The same index is kept, clamped to the end. Deleting index 2 of 3 leaves 2 items, and
        // since 2 >= 2 the last item (index 1) is selected. Deleting index 0 of 3 selects the new
        // index 0. Emptying the list selects null.
        SelectedAlert = selectedIndex >= Alerts.Count ? Alerts.LastOrDefault() : Alerts.ElementAtOrDefault(selectedIndex);
        ValidateAlerts();
    }

    async Task AcquireFromServer()
    {
        try
        {
            var retrievedValue = await Send();

            // The flag is reset first, so it stays set only if this reply sets it.
            ErrorOccurred = false;
            if (retrievedValue != null)
            {
                // Code 0 clears the message, 1 shows the NeuroLibFull text and sets the error
                // flag, and 2 sets only the GPU flag. Any other value leaves the message
                // unchanged.
                if (retrievedValue == 0)
                    ErrorMessage = string.Empty;
                else if (retrievedValue == 1)
                {
                    ErrorMessage = string.Format("{0}", Strings.Plugins.NeuroLibFull);
                    ErrorOccurred = true;
                }
                else if (retrievedValue == 2)
                    GpuErrorOccurred = true;
            }
            else
            {
                // A null result means either the query threw or the host returned something other
                // than an int. Both are shown as a connection error naming the server URL.
                ErrorMessage = string.Format("{0} {1}", Strings.Plugins.ServerConnectionError, _settingsHost.ServerUrl);
                ErrorOccurred = true;
            }
        }
        catch (Exception ex)
        {
            LogProvider.Instance().LogException(ex, "Safety Gear: Failed to check module state.");
        }
    }

    int? GetValueFromServer()
    {
        // The "as int?" cast yields null for any result that is not a boxed int.
        return _settingsHost.GetAdditionalInfoFromServer() as int?;
    }

    async Task<int?> Send()
    {
        try
        {
            // The blocking host call runs on a dedicated thread via LongRunning. On failure it is
            // logged and null is returned, which the caller reports as a connection error.
            return await Task.Factory.StartNew(GetValueFromServer, TaskCreationOptions.LongRunning);
        }
        catch (Exception ex)
        {
            LogProvider.Instance()?.LogException(ex, "Safety Gear: Failed to recieve data from server.");
        }
        return null;
    }
}
