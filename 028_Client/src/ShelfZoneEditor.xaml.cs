/*
 * Hosts a live viewer and an archive viewer for one channel, and exposes zone settings as
 * dependency properties that connect a ShelfZonesViewModel to bindings. LoadChannel stores the
 * view model, copies MaxZoneCount into it and makes it the DataContext. It must run before Shelves
 * changes or a zone is selected, because both handlers read the stored view model. ReleaseViewers
 * disposes both viewers.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using GUISDK;

internal partial class ShelfZoneEditor
{
    /// <summary>
    /// Default is 5. IsValidMaxZoneCount rejects values outside 0 to 10, so setting 11 makes WPF
    /// throw an ArgumentException.
    /// </summary>
    public static readonly DependencyProperty MaxZoneCountProperty =
        DependencyProperty.Register("MaxZoneCount", typeof(int), typeof(ShelfZoneEditor), new UIPropertyMetadata(5), IsValidMaxZoneCount);

    public static readonly DependencyProperty SelectedZoneIndexProperty =
        DependencyProperty.Register("SelectedZoneIndex", typeof(int), typeof(ShelfZoneEditor), new UIPropertyMetadata(0));

    public static readonly DependencyProperty ZonesProperty =
        DependencyProperty.Register("Zones", typeof(ObservableCollection<ZonePolygon>), typeof(ShelfZoneEditor));

    public static readonly DependencyProperty ShelvesProperty =
        DependencyProperty.Register("Shelves", typeof(ObservableCollection<Shelf>), typeof(ShelfZoneEditor), new UIPropertyMetadata(OnShelvesPropertyChanged));

    private ShelfZonesViewModel _zoneEditor;

    public ShelfZoneEditor()
    {
        InitializeComponent();
    }

    public int MaxZoneCount
    {
        get { return (int)GetValue(MaxZoneCountProperty); }
        set { SetValue(MaxZoneCountProperty, value); }
    }

    public int SelectedZoneIndex
    {
        get { return (int)GetValue(SelectedZoneIndexProperty); }
        set { SetValue(SelectedZoneIndexProperty, value); }
    }

    public ObservableCollection<ZonePolygon> Zones
    {
        get { return (ObservableCollection<ZonePolygon>)GetValue(ZonesProperty); }
        set { SetValue(ZonesProperty, value); }
    }

    public ObservableCollection<Shelf> Shelves
    {
        get { return (ObservableCollection<Shelf>)GetValue(ShelvesProperty); }
        set { SetValue(ShelvesProperty, value); }
    }
    
    public void LoadChannel(ShelfZonesViewModel zoneEditor, Guid channelId)
    {
        _zoneEditor = zoneEditor;
        // The value is copied once here, so later changes to MaxZoneCount do not reach the view
        // model.
        _zoneEditor.MaxZoneCount = MaxZoneCount;
        DataContext = _zoneEditor;
        RtViewer.Play(channelId);
        try
        {
            // Archive playback starts 20 seconds before the current local time. Any failure is
            // swallowed, so LoadChannel still completes with live playback already started.
            ArchiveVideoViewer.SwitchToChannel(channelId, DateTime.Now.AddSeconds(-20.0));
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public void ReleaseViewers()
    {
        RtViewer.Dispose();
        ArchiveVideoViewer.Dispose();
    }

    private static bool IsValidMaxZoneCount(object value)
    {
        int count = Convert.ToInt32(value);
        return count >= 0 && count <= 10;
    }

    private static void OnShelvesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ShelfZoneEditor)d).ShelvesChanged();
    }

    private void ShelvesChanged()
    {
        // Shelves are handed to the view model only if it has none yet, so later replacements of
        // this property are not passed on.
        if (_zoneEditor.Shelves == null)
        {
            _zoneEditor.Shelves = Shelves;
        }
    }

    private void ZonesListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        int selectedIndex = ZoneList.SelectedIndex;
        Zones = _zoneEditor.Zones;
        // SelectedIndex is -1 when nothing is selected, which maps to 0, the same as the property
        // default. Zones is refreshed from the view model on every selection change.
        SelectedZoneIndex = selectedIndex == -1 ? 0 : selectedIndex;
    }
}
