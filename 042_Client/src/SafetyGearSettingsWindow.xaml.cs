/*
 * Code-behind for a settings window that shows a live view of one virtual device and edits the
 * alert settings held in the window's DataContext, an AlertSettingsViewModel. Each button handler
 * reads that view model, opens a modal DialogWindow around an editor, and writes the editor's
 * result back only when the dialog returns true. Zone selection and direction changes also keep
 * the viewer's line-direction display in step with the selected alert zone's Direction.
 */
using Gardalor.Analysis.TrackerNS;
using CommonTools.Algorithms.Tracking;
using GUISDK;
using GUISDK.Controls;
using static Localization.Strings.Plugins;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using MinMaxSizeEditor = GUISDK.Controls.MinMaxSizeEditor;
using ZoneEditorBrush = GUISDK.ZoneEditorBrush;
using NPTMAlertZone = AlertZoneDetails;

partial class SafetyGearSettingsWindow
{
    public SafetyGearSettingsWindow(Guid virtualDeviceId)
    {
        InitializeComponent();

        // The viewer starts playing the device passed to the constructor, after
        // InitializeComponent has created it.
        Viewer.RtViewer.Play(virtualDeviceId);
    }

    private void ListOfZones_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        int addedItemsCount = e.AddedItems.Count;

        if (addedItemsCount > 0)
        {
            var zone = e.AddedItems[0] as NPTMAlertZone;
            if (zone != null && zone.AlertType == AlertZoneType.LineIntersection)
            {
                // The variant is OnlyOut only for DirectionOne; DirectionSecond and Both both get
                // OnlyIn, matching the pairs used in Button_ChangeDirection.
                var variant = zone.Direction == AlertZoneDirection.DirectionOne ? PeopleCountingVariant.OnlyOut : PeopleCountingVariant.OnlyIn;
                Viewer.SetLineDirection(zone.Direction, variant);
            }
        }

        int removedItemsCount = e.RemovedItems.Count;
        // When the selection is cleared but the list still has items, the first item is selected
        // again, so the list keeps a selection whenever it is non-empty.
        if (addedItemsCount == 0 && removedItemsCount > 0 && AlertList.Items.Count > 0)
        {
            AlertList.SelectedItem = AlertList.Items[0] as NPTMAlertZone;
        }
    }

    private void Button_EditMinMaxSize(object sender, System.Windows.RoutedEventArgs e)
    {
        var settings = DataContext as AlertSettingsViewModel;
        if (settings == null)
        {
            return;
        }

        var minMaxSizeEditor = new MinMaxSizeEditor(settings.ChannelId, 640, 480, settings.MinObjectSize, settings.MaxObjectSize);
        minMaxSizeEditor.NeedShowArchive = true;

        var dw = new DialogWindow(this, global::Localization.Strings.Plugins.AbandonedObject.SizeWindowTitle, minMaxSizeEditor);
        var result = dw.ShowDialog();

        // ShowDialog returns a nullable bool, so both false and null count as cancel and leave the
        // stored sizes unchanged.
        if (result != true)
        {
            return;
        }

        settings.MinObjectSize = new Rect(minMaxSizeEditor.RelativeRectMin.X,
            minMaxSizeEditor.RelativeRectMin.Y, minMaxSizeEditor.RelativeRectMin.Width,
            minMaxSizeEditor.RelativeRectMin.Height);
        settings.MaxObjectSize = new Rect(minMaxSizeEditor.RelativeRectMax.X,
            minMaxSizeEditor.RelativeRectMax.Y, minMaxSizeEditor.RelativeRectMax.Width,
            minMaxSizeEditor.RelativeRectMax.Height);
    }

    private void SetupZone_Button_EditClickCloud(object sender, System.Windows.RoutedEventArgs e)
    {
        var settings = DataContext as AlertSettingsViewModel;
        if (settings == null)
        {
            return;
        }

        // The using block disposes the editor on every exit path, including both early returns.
        using (var zoneEditor = new ZoneEditorBrush())
        {
            // The editor is limited to one zone, because only one detection zone is read back.
            zoneEditor.MaxZoneCount = 1;
            zoneEditor.Width = 460;

            // The editor is seeded with a new ZoneBase built from the current detection zone's
            // map.
            var cloudZone = new ZoneBase((settings.DetectionZone).Map);
            var collectionZones = new Collection<ZoneBase>
            {
                cloudZone
            };

            zoneEditor.Initialize(settings.ChannelId, collectionZones);

            var dw = new DialogWindow(this, global::Localization.Strings.Plugins.AbandonedObject.ZoneWindowTitle,
                zoneEditor);
            var result = dw.ShowDialog();

            if (result != true)
            {
                return;
            }

            var zones = zoneEditor.ZoneList;
            // A missing or empty zone list keeps the existing detection zone.
            if (zones == null || !zones.Any())
            {
                return;
            }

            settings.DetectionZone = new ZoneBase(zones[0].Map);
        }
    }

    private void Button_ChangeDirection(object sender, System.Windows.RoutedEventArgs e)
    {
        var settings = DataContext as AlertSettingsViewModel;
        if (settings == null)
        {
            return;
        }

        // Each click moves the direction through the cycle DirectionOne, DirectionSecond, Both and
        // back to DirectionOne, and updates the viewer to match. Any other value is left
        // unchanged.
        switch (settings.SelectedAlert.Direction)
        {
            case AlertZoneDirection.DirectionSecond:
                settings.SelectedAlert.Direction = AlertZoneDirection.Both;
                Viewer.SetLineDirection(AlertZoneDirection.Both, PeopleCountingVariant.OnlyIn);
                break;
            case AlertZoneDirection.Both:
                settings.SelectedAlert.Direction = AlertZoneDirection.DirectionOne;
                Viewer.SetLineDirection(AlertZoneDirection.DirectionOne, PeopleCountingVariant.OnlyOut);
                break;
            case AlertZoneDirection.DirectionOne:
                settings.SelectedAlert.Direction = AlertZoneDirection.DirectionSecond;
                Viewer.SetLineDirection(AlertZoneDirection.DirectionSecond, PeopleCountingVariant.OnlyIn);
                break;
        }
    }
}
