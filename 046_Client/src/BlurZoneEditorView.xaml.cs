/*
 * Hosts the blur-zone editor next to a live viewer and an archive viewer for one channel, and
 * links its dependency properties to a BlurZoneEditorViewModel. BindViewModel must run first: it
 * stores the view model, copies MaxZoneCount into it, makes it the DataContext and starts both
 * viewers. The BlurObjects change handler and the list selection handler both read that stored
 * view model. When the list selection changes, the view re-exposes the view model's Zones and a
 * clamped SelectedZoneIndex.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using GUISDK;

/// <summary>
/// Interaction logic for BlurZoneEditorView.xaml
/// </summary>
internal partial class BlurZoneEditorView
{
	private BlurZoneEditorViewModel _blurZoneEditorVm;

	public BlurZoneEditorView()
	{
		InitializeComponent();
	}

	public int MaxZoneCount
	{
		get { return (int)this.GetValue(MaxZoneCountProperty); }
		set { this.SetValue(MaxZoneCountProperty, value); }
	}
	/// <summary>
	/// Defaults to 5; IsMaxZoneCountValid allows only 0 through 10, and WPF throws
	/// ArgumentException when a value outside that range is set.
	/// </summary>
	public static readonly DependencyProperty MaxZoneCountProperty = DependencyProperty.Register("MaxZoneCount", typeof(int), typeof(BlurZoneEditorView), new UIPropertyMetadata(5), new ValidateValueCallback(IsMaxZoneCountValid));

	public int SelectedZoneIndex
	{
		get { return (int)this.GetValue(SelectedZoneIndexProperty); }
		set { this.SetValue(SelectedZoneIndexProperty, value); }
	}
	public static readonly DependencyProperty SelectedZoneIndexProperty = DependencyProperty.Register("SelectedZoneIndex", typeof(int), typeof(BlurZoneEditorView), new UIPropertyMetadata(0));

	public ObservableCollection<ZonePolygon> Zones
	{
		get { return (ObservableCollection<ZonePolygon>)this.GetValue(ZonesProperty); }
		set { this.SetValue(ZonesProperty, value); }
	}
	public static readonly DependencyProperty ZonesProperty = DependencyProperty.Register("Zones", typeof(ObservableCollection<ZonePolygon>), typeof(BlurZoneEditorView));

	public ObservableCollection<BlurObjectViewModel> BlurObjects
	{
		get { return (ObservableCollection<BlurObjectViewModel>)this.GetValue(BlurObjectsProperty); }
		set { this.SetValue(BlurObjectsProperty, value); }
	}
	public static readonly DependencyProperty BlurObjectsProperty = DependencyProperty.Register("BlurObjects", typeof(ObservableCollection<BlurObjectViewModel>), typeof(BlurZoneEditorView), new UIPropertyMetadata(new PropertyChangedCallback(OnBlurObjectsPropertyChanged)));


	public void BindViewModel(BlurZoneEditorViewModel blurZoneEditorVm, Guid id)
	{
		_blurZoneEditorVm = blurZoneEditorVm;
		// Copied once at bind time, so later changes to the view's MaxZoneCount do not reach the
		// view model.
		_blurZoneEditorVm.MaxZoneCount = MaxZoneCount;
		DataContext = _blurZoneEditorVm;
		RtViewer.Play(id);
		try
		{
			// Archive playback starts 20 seconds before the current local time.
			ArchiveVideoViewer.SwitchToChannel(id, DateTime.Now.AddSeconds(-20));
		}
		catch (Exception)
		{
		}
	}

	public void ReleaseViewers()
	{
		RtViewer.Dispose();
		ArchiveVideoViewer.Dispose();
	}

	private static bool IsMaxZoneCountValid(object value)
	{
		int maxZoneCount = Convert.ToInt32(value);
		return maxZoneCount >= 0
			   && maxZoneCount <= 10;
	}

	private static void OnBlurObjectsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
	{
		((BlurZoneEditorView)source).OnBlurObjectsPropertyChanged();
	}

	private void OnBlurObjectsPropertyChanged()
	{
		// Fills only an empty view model slot, so the first collection bound stays in use.
		if (_blurZoneEditorVm.BlurObjects == null)
		{
			_blurZoneEditorVm.BlurObjects = BlurObjects;
		}
	}

	#region EventHandlers

	private void ZonesList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		int indexOfSelectedListZoneItem = zoneListBox.SelectedIndex;
		Zones = _blurZoneEditorVm.Zones;
		// SelectedIndex is -1 when nothing is selected, and that case maps to zone 0.
		SelectedZoneIndex = (indexOfSelectedListZoneItem == -1 ? 0 : indexOfSelectedListZoneItem);
	}

	#endregion
}
