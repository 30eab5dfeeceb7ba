/*
 * A WPF window for editing a channel's tracking settings, which plays the channel's live video and
 * binds its controls to the supplied view model. Button handlers open modal DialogWindow editors
 * for object sizes and the detection zone, and write results back only when the dialog returns
 * true. Direction handlers keep the viewer's line overlay matched to the selected alert zone. At
 * construction a background query asks the settings host for a module state and turns the reply
 * into a status message and the view model's error flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using CommonTools.Algorithms.Tracking;
using GUISDK;
using GUISDK.Controls;

internal partial class TrackingSettingsWindow : Window
{
    private readonly ISettingsHost _settingsHost;
    private readonly Tracking.Client.ChannelSettingsViewModel _viewModel;

    /// <summary>
    /// CheckModuleState is started without being awaited, so the window opens while the server
    /// query is still running.
    /// </summary>
    public TrackingSettingsWindow(Guid channelId, Tracking.Client.ChannelSettingsViewModel viewModel, ISettingsHost settingsHost)
    {
        InitializeComponent();
        DataContext = viewModel;
        _viewModel = viewModel;
        _settingsHost = settingsHost;
        Viewer.RtViewer.Play(channelId);
        CheckModuleState();
    }

    private void OnSetMinMaxSizes(object sender, RoutedEventArgs e)
    {
        var viewModel = DataContext as Tracking.Client.ChannelSettingsViewModel;
        if (viewModel == null)
            return;

        // Editing happens on the editor's own values, so cancelling the dialog leaves the view
        // model's sizes untouched.
        var sizeEditor = new MinMaxSizeEditor(viewModel.ChannelId, 640, 480, viewModel.MinObjectSize, viewModel.MaxObjectSize)
        {
            NeedShowArchive = true
        };
        var dialog = new DialogWindow(this, Localization.Strings.Plugins.AbandonedObject.SizeWindowTitle, sizeEditor);
        if (dialog.ShowDialog() != true)
            return;

        // The relative rectangles are copied field by field into new Rect values before being
        // assigned.
        viewModel.MinObjectSize = new Rect(sizeEditor.RelativeRectMin.X, sizeEditor.RelativeRectMin.Y, sizeEditor.RelativeRectMin.Width, sizeEditor.RelativeRectMin.Height);
        viewModel.MaxObjectSize = new Rect(sizeEditor.RelativeRectMax.X, sizeEditor.RelativeRectMax.Y, sizeEditor.RelativeRectMax.Width, sizeEditor.RelativeRectMax.Height);
    }

    private void OnAlertZoneTypeChanged(object sender, SelectionChangedEventArgs e)
    {
        // Both the added and the removed items are read because the same event covers a new
        // selection and a cleared one.
        int addedCount = e.AddedItems.Count;
        if (addedCount > 0)
        {
            var alert = e.AddedItems[0] as AlertZoneViewModel;
            if (alert != null && alert.AlertType == AlertZoneType.LineIntersection)
            {
                // Both directions draw with the Default variant and a single direction with
                // OnlyIn, the same mapping OnSwitchAbandonDirection uses.
                PeopleCountingVariant variant = alert.Direction == AlertZoneDirection.Both
                    ? PeopleCountingVariant.Default
                    : PeopleCountingVariant.OnlyIn;
                Viewer.SetLineDirection(alert.Direction, variant);
            }
        }

        int removedCount = e.RemovedItems.Count;
        // When the selection is cleared while items remain, the first item is selected again,
        // which raises this event once more with an added item.
        if (addedCount == 0 && removedCount > 0 && AlertZoneList.Items.Count > 0)
            AlertZoneList.SelectedItem = AlertZoneList.Items[0] as AlertZoneViewModel;
    }

    private async Task CheckModuleState()
    {
        try
        {
            // Null means no usable reply, either a failed query or a result that was not an int,
            // and leads to the connection error message.
            int? moduleState = await ReceiveServerData();
            _viewModel.IsErrorOccurred = false;
            // A state other than 0, 1 or 2 clears the error flag but leaves the status text
            // unchanged.
            if (moduleState.HasValue)
            {
                if (moduleState.Value == 0)
                {
                    StatusText.Text = string.Empty;
                }
                else if (moduleState.Value == 1)
                {
                    StatusText.Text = string.Format("{0}", Localization.Strings.Plugins.NeuroLibFull);
                    _viewModel.IsErrorOccurred = true;
                }
                else if (moduleState.Value == 2)
                {
                    StatusText.Text = string.Format("{0}", Localization.Strings.GUI.Tracker.SettingsChannelControl.GpuNotFound);
                    _viewModel.IsErrorOccurred = true;
                }
            }
            else
            {
                StatusText.Text = string.Format("{0} {1}", Localization.Strings.Plugins.ServerConnectionError, _settingsHost.ServerUrl);
                _viewModel.IsErrorOccurred = true;
            }
        }
        catch (Exception ex)
        {
            PluginHostContext.LogManager.LogException(ex, "Tracking. Failed to check module state.");
        }
    }

    /// <summary>
    /// Any exception from the server call is logged and turned into null, so CheckModuleState
    /// reports it as a connection error.
    /// </summary>
    private async Task<int?> ReceiveServerData()
    {
        try
        {
            // The blocking host call runs on a LongRunning task so it does not hold the UI thread;
            // the await resumes on the UI context, so the caller can update StatusText.
            var receiveTask = new Task<int?>(GetAdditionalInfo, TaskCreationOptions.LongRunning);
            receiveTask.Start();
            return await receiveTask;
        }
        catch (Exception ex)
        {
            PluginHostContext.LogManager.LogException(ex, "Tracking. Failed to recieve data from server.");
            return null;
        }
    }

    private int? GetAdditionalInfo()
    {
        return _settingsHost.GetAdditionalInfoFromServer() as int?;
    }

    private void OnSwitchAbandonDirection(object sender, RoutedEventArgs e)
    {
        var viewModel = DataContext as Tracking.Client.ChannelSettingsViewModel;
        if (viewModel == null)
            return;

        // Each click moves through DirectionOne, DirectionSecond, Both and back to DirectionOne,
        // updating the model and the overlay together.
        switch (viewModel.SelectedAlert.Direction)
        {
            case AlertZoneDirection.DirectionOne:
                viewModel.SelectedAlert.Direction = AlertZoneDirection.DirectionSecond;
                Viewer.SetLineDirection(AlertZoneDirection.DirectionSecond, PeopleCountingVariant.OnlyIn);
                break;
            case AlertZoneDirection.DirectionSecond:
                viewModel.SelectedAlert.Direction = AlertZoneDirection.Both;
                Viewer.SetLineDirection(AlertZoneDirection.Both, PeopleCountingVariant.Default);
                break;
            case AlertZoneDirection.Both:
                viewModel.SelectedAlert.Direction = AlertZoneDirection.DirectionOne;
                Viewer.SetLineDirection(AlertZoneDirection.DirectionOne, PeopleCountingVariant.OnlyIn);
                break;
        }
    }

    private void OnSetZone(object sender, RoutedEventArgs e)
    {
        var viewModel = DataContext as Tracking.Client.ChannelSettingsViewModel;
        if (viewModel == null)
            return;

        using (var zoneEditor = new ZoneEditorBrush())
        {
            zoneEditor.MaxZoneCount = 1;
            zoneEditor.Width = 460d;
            // The editor gets a new ZoneBase built from the current map, so an edit reaches the
            // view model only through the assignment below.
            var zone = new ZoneBase(viewModel.DetectionZone.Map);
            var zones = new Collection<ZoneBase> { zone };
            zoneEditor.Initialize(viewModel.ChannelId, (IList<ZoneBase>)zones);

            var dialog = new DialogWindow(this, Localization.Strings.Plugins.AbandonedObject.ZoneWindowTitle, zoneEditor);
            if (dialog.ShowDialog() != true)
                return;

            IList<ZoneBase> zoneList = zoneEditor.ZoneList;
            bool hasZones = zoneList != null && zoneList.Any();
            // A cancelled dialog or an empty zone list leaves DetectionZone as it was; the using
            // block disposes the editor on every path.
            if (!hasZones)
                return;

            // Only the first zone is taken, matching MaxZoneCount of 1, and it is wrapped in a new
            // ZoneBase.
            viewModel.DetectionZone = new ZoneBase(zoneList[0].Map);
        }
    }
}
