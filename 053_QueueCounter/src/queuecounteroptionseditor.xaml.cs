/*
 * A WPF window for editing queue-counter settings: one person-size box and one or more detection
 * zones, each drawn as a draggable rectangle over a live video frame on DetectionCanvas. Zones are
 * stored in 0..1 units of the canvas size and are scaled to canvas pixels when the rectangles are
 * built in the Loaded handler. ZoneList is bound to _detectZoneCollection, and _detectAreaList
 * holds the matching rectangles at the same indexes. The per-zone properties read and write the
 * zone at ZoneList.SelectedIndex and are refreshed when the selection changes. Saving scales the
 * rectangles back into settings and sets NeedSaveSettings before the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using QueueCounter;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Gardalor.Analysis;

public partial class QueueCounterOptionsEditor : Window, INotifyPropertyChanged
{
	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Built in the constructor from the passed settings through the QueueCounterSettings(s)
	/// constructor, or from DefaultSettings when null; the caller reads it back through Settings.
	/// </summary>
	private readonly QueueCounterSettings settings;
	/// <summary>
	/// The person-size box; its canvas elements come right after child 0, which the index
	/// arithmetic in remDetectAreaByNum relies on.
	/// </summary>
	private ResizableDragBox _detectAreaItem;
	private WriteableBitmap _WritableBitmap;
	/// <summary>
	/// Serves both as the DPI of the WriteableBitmap in UpdateFrame and as the base value that
	/// calcDpiMultipliers scales.
	/// </summary>
	const double WidthAndHeight = 96.0;
	/// <summary>
	/// Outline thickness given to the selected zone in paintRects; unselected zones get 1.
	/// </summary>
	const int ShortStep = 6;
	/// <summary>
	/// DPI values after device scaling; only CreateBitmapSource uses them.
	/// </summary>
	private double pictureWidth = WidthAndHeight;
	private double pictureHeight = WidthAndHeight;
	/// <summary>
	/// Kept parallel to _detectZoneCollection: index i in both lists refers to the same zone, so
	/// every add or delete must change both at the same index.
	/// </summary>
	private readonly List<ResizableDragItem> _detectAreaList = new List<ResizableDragItem>();
	private ObservableCollection<DetectZoneDef> _detectZoneCollection = new ObservableCollection<DetectZoneDef>();

	public QueueCounterSettings Settings { get { return settings; } }


	static readonly PixelFormat _typeOfVideo = PixelFormats.Bgr24;
	readonly BitmapPalette _bitmapPalette = BitmapPalettes.WebPalette;
	static readonly System.Windows.Media.Brush _greenBrush = Brushes.Orange;
	static readonly System.Windows.Media.Brush _ligenBrush = new SolidColorBrush { Color = Colors.Orange, Opacity = 0.5 };
	/// <summary>
	/// Set only by the save handler, so a caller can check NeedSaveSettings after the window closes
	/// and see whether Settings should be taken.
	/// </summary>
	private bool _needSaveSettings = false;
	private bool _playVideo = true;

	public bool NeedSaveSettings { get { return _needSaveSettings; } }

	/// <summary>
	/// Text form of the selected zone's CntMax, empty when nothing is selected; the setter does
	/// nothing without a selection and lets Convert.ToInt32 throw FormatException on non-numeric
	/// text.
	/// </summary>
	public string StMaxCnt
	{
		get
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				return _detectZoneCollection[ZoneList.SelectedIndex].CntMax.ToString();
			else
			{
				return "";
			}
		}
		set
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				_detectZoneCollection[ZoneList.SelectedIndex].CntMax = Convert.ToInt32(value);
		}
	}

	public string StMedCnt
	{
		get
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				return _detectZoneCollection[ZoneList.SelectedIndex].CntMed.ToString();
			else
			{
				return "";
			}
		}
		set
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				_detectZoneCollection[ZoneList.SelectedIndex].CntMed = Convert.ToInt32(value);
		}
	}

	public bool StandingMode
	{
		get
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				return	_detectZoneCollection[ZoneList.SelectedIndex].StandingPeopleMode;
			else
			{
				return false;
			}
		}
		// Setting the mode toggles CountGrid and StandingPanel even with no selection; turning it
		// on also forces the zone's CntMax and the MaxTotalBox text to 0.
		set
		{
            if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
                _detectZoneCollection[ZoneList.SelectedIndex].StandingPeopleMode = value;
            CountGrid.IsEnabled = !value;
            StandingPanel.IsEnabled = value;
			if (value)
			{
				if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
					_detectZoneCollection[ZoneList.SelectedIndex].CntMax = 0;
				MaxTotalBox.Text = "0";
			}
		}
	}

	/// <summary>
	/// Shown in seconds; the setter parses whole seconds only, so text such as "2.5" throws
	/// FormatException in Convert.ToInt32.
	/// </summary>
	public string StandingModeTime
	{
		get
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				return _detectZoneCollection[ZoneList.SelectedIndex].StandingPeopleTime.TotalSeconds.ToString();
			else
			{
				return "";
			}
		}
		set
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				_detectZoneCollection[ZoneList.SelectedIndex].StandingPeopleTime = TimeSpan.FromSeconds(Convert.ToInt32(value));
		}
	}

	/// <summary>
	/// Shown as a percentage over a stored fraction: a stored 0.25 reads as 25, and writing 40
	/// stores 0.4.
	/// </summary>
	public double StandingModeSensitivity
	{
		get
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				return _detectZoneCollection[ZoneList.SelectedIndex].StandingPeopleSensitivity * 100;
			else
			{
				return 0;
			}
		}
		set
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				_detectZoneCollection[ZoneList.SelectedIndex].StandingPeopleSensitivity = value / 100;
		}
	}

	public int StandAlgorithm
	{
		get
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				return _detectZoneCollection[ZoneList.SelectedIndex].StandingPeopleAlgorithm;
			else
			{
				return 0;
			}
		}
		set
		{
			if (ZoneList.Items.Count > 0 && ZoneList.SelectedIndex >= 0)
				_detectZoneCollection[ZoneList.SelectedIndex].StandingPeopleAlgorithm = value;
		}
	}

	/// <summary>
	/// DataContext is the window itself so the XAML bindings reach the per-zone properties; the
	/// rectangles are not built here because the canvas has no actual size until layout.
	/// </summary>
	public QueueCounterOptionsEditor(QueueCounterSettings s)
	{
		this.InitializeComponent();
		this.DataContext = this;

        calcDpiMultipliers();
		this.settings = s == null ? QueueCounterSettings.DefaultSettings() : new QueueCounterSettings(s);
        ZoneList.ItemsSource = _detectZoneCollection;
	}

    /// <summary>
    /// Takes the device transform of the main window; if that window has no presentation source
    /// yet, both values stay at 96. At 150% scaling M11 and M22 are 1.5, giving 144.
    /// </summary>
    private void calcDpiMultipliers()
    {
        var dpiInfo = PresentationSource.FromVisual(Application.Current.MainWindow);
        if (dpiInfo != null && dpiInfo.CompositionTarget != null)
        {
            Matrix currentDpiMatrix = dpiInfo.CompositionTarget.TransformToDevice;
            pictureWidth = WidthAndHeight * currentDpiMatrix.M11;
            pictureHeight = pictureHeight * currentDpiMatrix.M22;
        }
    }

    /// <summary>
    /// Must be called before the window loads, because the Loaded handler reads
    /// PerspectiveSettings.
    /// </summary>
    public void SetPerspectiveSettings(BasePerspectiveInitialiseSettings p)
    {
        settings.PerspectiveSettings = p;
    }

	/// <summary>
	/// Runs after layout so DetectionCanvas.ActualWidth and ActualHeight are valid for scaling the
	/// stored 0..1 rectangles.
	/// </summary>
	void QueueCounterOptionsEditor_Loaded(object sender, RoutedEventArgs e)
	{
		BasePerspectiveInitialiseSettings ph = settings.PerspectiveSettings;
		double width = DetectionCanvas.ActualWidth;
		double height = DetectionCanvas.ActualHeight;
		Size imageSize = new Size(width, height);
		Point upA, upB;
		double downA, downB;
		ph.GetScreenCoords(imageSize, out upA, out downA, out upB, out downB);
		Rect boundsrect = new Rect(0, 0, width, height);

		// Keeps only the first canvas child, so loading again does not stack duplicate rectangles.
		DetectionCanvas.Children.RemoveRange(1, DetectionCanvas.Children.Count - 1);
        // The person box is created before any zone so its elements occupy the canvas slots right
        // after child 0.
        makeDetectHumanItem(settings.HumanRect);

        selectDetectHumanItem();
        // Each zone also updates the standing-mode panels, so after the loop they reflect the last
        // zone until the selection change refreshes them.
        foreach (DetectZoneDef p in settings.DetectionAreas)
        {
            makeDetectAreaIncOptions(p);
        }
        ZoneList.ItemsSource = _detectZoneCollection;

        // Selecting the first zone raises SelectionChanged, which repaints and refreshes the bound
        // per-zone properties.
        if (_detectZoneCollection.Count > 0)
            ZoneList.SelectedIndex = 0;

        paintRects();
	}

    /// <summary>
    /// Walks _detectAreaList with a counter that matches ZoneList indexes; the selected zone is
    /// drawn red and thick, the rest yellow and thin, and with no selection (-1) every zone is
    /// yellow.
    /// </summary>
    private void paintRects()
    {
        int i = 0;
        foreach (var rect in _detectAreaList)
        {
            if (i == ZoneList.SelectedIndex)
            {
                rect.ApplyHighlight(Colors.Red, ShortStep, true);
            }
            else
            {
                rect.ApplyHighlight(Colors.Yellow, 1, false);
            }
            i++;
            
        }
    }

    private void selectDetectHumanItem()
    {
        _detectAreaItem.SetSelected(true);
    }

    /// <summary>
    /// Frames are dropped while paused or when pic_type differs from the 24 bits per pixel of
    /// Bgr24.
    /// </summary>
    public void UpdateFrame(int width, int height, int cutoff, int stride, byte[] videoData, int pic_type)
    {
        if (!_playVideo) return;
        if (pic_type != _typeOfVideo.BitsPerPixel) return;

        // When a new bitmap is made for a new size, that frame's pixels are not written; pixels
        // appear from the next frame of the same size, read from videoData starting at offset
        // cutoff.
        bool resizeRequired = _WritableBitmap == null || _WritableBitmap.PixelWidth != width || _WritableBitmap.PixelHeight != height;
        if (resizeRequired)
            _WritableBitmap = new WriteableBitmap(width, height, WidthAndHeight, WidthAndHeight, _typeOfVideo, null);
        else
            _WritableBitmap.WritePixels(new Int32Rect(0, 0, width, height), videoData, stride, cutoff);

        FrameImage.Source = _WritableBitmap;
    }

    /// <summary>
    /// With a nonzero offset, height × stride bytes are copied out starting at that offset; for
    /// example 480 rows of stride 1920 copy 921600 bytes.
    /// </summary>
    BitmapSource CreateBitmapSource(int width, int height, int cuttoff, int stride, byte[] videoData)
    {
        byte[] yv12Data;

        if (cuttoff == 0)
        {
            yv12Data = videoData;
        }
        else
        {
            int size = height * stride;
            yv12Data = new byte[size];
            Buffer.BlockCopy(videoData, cuttoff, yv12Data, 0, size);
        }

        return BitmapSource.Create(width, height, pictureWidth, pictureHeight, _typeOfVideo, _bitmapPalette, yv12Data, stride);
    }

    private void playButton_Click(object sender, RoutedEventArgs e)
	{
        if (_playVideo)
			stopPlayVideo();
		else
			startPlayVideo();
	}

	void stopPlayVideo()
	{
        _playVideo = false;
        PlayButton.Content = Localization.Strings.Plugins.CrowdCounter.ConfPlayFrame;
	}

	void startPlayVideo()
	{
        _playVideo = true;
        PlayButton.Content = Localization.Strings.Plugins.CrowdCounter.ConfStopFrame;
	}

    /// <summary>
    /// Adds at most 6 zones. A new zone copies CntMed and CntMax from the last zone and is named
    /// with the default name and the count before adding, so with two zones present it gets the
    /// suffix " 2"; the first zone keeps DefaultZone's values.
    /// </summary>
    private void addMax()
    {
        if (_detectZoneCollection.Count < 6)
        {
            DetectZoneDef dz = DetectZoneDef.DefaultZone();
            if (_detectZoneCollection.Count > 0)
            {
                dz.CntMed = _detectZoneCollection[_detectZoneCollection.Count - 1].CntMed;
                dz.CntMax = _detectZoneCollection[_detectZoneCollection.Count - 1].CntMax;
                dz.Name = Localization.Strings.Plugins.CrowdCounter.DefaultZoneName + " " + _detectZoneCollection.Count;
            }
            makeDetectAreaIncOptions(dz);
            ZoneList.SelectedIndex = _detectZoneCollection.Count - 1;
        }
    }

	private void _add_btn_Click(object sender, RoutedEventArgs e)
	{
		addMax();
	}

	/// <summary>
	/// Computes the start of a zone's canvas elements as 1 + the person box's element count +
	/// zoneIndex × the element count of zone 0, which assumes every zone has as many elements as
	/// zone 0. With 4 person-box elements and 5 per zone, zone 2 starts at 15 and 5 are removed. It
	/// reads _detectAreaList, so it must run before the zone leaves that list.
	/// </summary>
	private void remDetectAreaByNum(int zoneIndex)
	{
		if (zoneIndex >= 0 && zoneIndex < _detectAreaList.Count)
			DetectionCanvas.Children.RemoveRange(_detectAreaItem.ElementCount + 1 + zoneIndex * _detectAreaList[0].ElementCount, _detectAreaList[zoneIndex].ElementCount);
	}

	/// <summary>
	/// Canvas elements are removed first, while the indexes still line up, and then the zone is
	/// removed from both lists at the same index.
	/// </summary>
	private void _del_btn_Click(object sender, RoutedEventArgs e)
	{
        if (ZoneList.SelectedIndex >= 0 && ZoneList.SelectedIndex < _detectZoneCollection.Count)
        {
            int selected = ZoneList.SelectedIndex;
            remDetectAreaByNum(selected);
            _detectZoneCollection.RemoveAt(selected);
            _detectAreaList.RemoveAt(selected);
            if (_detectZoneCollection.Count > 0)
                ZoneList.SelectedIndex = 0;
        }
	}

    /// <summary>
    /// Resets the zone to cover the whole canvas in pixels and then calls ApplyDrag with the drag
    /// mode set to None.
    /// </summary>
    private void clearRect(int zoneIndex)
    {
        if (zoneIndex < 0) return;
        if (zoneIndex >= _detectAreaList.Count) return;
        ResizableDragItem dRct = _detectAreaList[zoneIndex];
        dRct.ItemX = 0;  dRct.ItemY = 0;
        dRct.ItemWidth = DetectionCanvas.ActualWidth; dRct.ItemHeight = DetectionCanvas.ActualHeight;
        dRct.ActiveDragMode = DragMode.None;
        dRct.ApplyDrag(new Point(0,0));
    }

	private void _clear_btn_Click(object sender, RoutedEventArgs e)
	{
		clearRect(ZoneList.SelectedIndex);
	}

	private void Image_MouseDown(object sender, MouseButtonEventArgs e)
	{

	}

	/// <summary>
	/// The person box is told apart from the zones by comparing the dragged rectangle's size with
	/// its DragBox within 0.1 pixel, so a zone of the very same size is handled as the person box;
	/// otherwise the selected zone is moved.
	/// </summary>
	private void pictureBox_DragOver(object sender, DragEventArgs e)
	{
		Rectangle r = e.Data.GetData(typeof(Rectangle)) as Rectangle;
		if (r != null)
		{
			if (Math.Abs(r.ActualHeight - _detectAreaItem.DragBox.ActualHeight) < 0.1 && Math.Abs(r.ActualWidth - _detectAreaItem.DragBox.ActualWidth) < 0.1)
			{
                Point val = e.GetPosition(DetectionCanvas);
				_detectAreaItem.UpdateDrag(val);
            }
            else if (ZoneList.SelectedIndex >= 0)
            {
                Point val = e.GetPosition(DetectionCanvas);
				_detectAreaList[ZoneList.SelectedIndex].ApplyDrag(val);
            }
		}
	}

	/// <summary>
	/// DragLeave also fires when the pointer passes onto child elements; positions still inside the
	/// canvas are ignored, so state is committed only when the drag leaves the picture.
	/// </summary>
	private void pictureBox_DragLeave(object sender, DragEventArgs e)
	{
       Point point = e.GetPosition(DetectionCanvas);
	   if (isInPictureBounds(point))
           return;

        Rectangle r = e.Data.GetData(typeof(Rectangle)) as Rectangle;
        if (r != null)
        {
            if (Math.Abs(r.ActualHeight - _detectAreaItem.DragBox.ActualHeight) < 0.1 && Math.Abs(r.ActualWidth - _detectAreaItem.DragBox.ActualWidth) < 0.1)
            {
                _detectAreaItem.SaveStartState();
            }
            else if (ZoneList.SelectedIndex >= 0)
                _detectAreaList[ZoneList.SelectedIndex].BeginDrag();
        }
	}

    private bool isInPictureBounds(Point p)
    {
        return (p.X >= 0 && p.X < DetectionCanvas.ActualWidth && p.Y >= 0 && p.Y < DetectionCanvas.ActualHeight);
    }

	/// <summary>
	/// Uses the same size test as DragOver to decide whether the person box or the selected zone
	/// gets its drag state committed.
	/// </summary>
	private void pictureBox_Drop(object sender, DragEventArgs e)
	{
        Rectangle r = e.Data.GetData(typeof(Rectangle)) as Rectangle;
        if (r != null)
        {
            if (Math.Abs(r.ActualHeight - _detectAreaItem.DragBox.ActualHeight) < 0.1 && Math.Abs(r.ActualWidth - _detectAreaItem.DragBox.ActualWidth) < 0.1)
            {
                _detectAreaItem.SaveStartState();
            }
            else if (ZoneList.SelectedIndex >= 0)
                _detectAreaList[ZoneList.SelectedIndex].BeginDrag();
        }
	}

	/// <summary>
	/// Closes without setting _needSaveSettings, so the edits are not taken by the caller.
	/// </summary>
	private void qcDoneButton_Close(object sender, EventArgs e)
	{
		Close();
	}

	private void qcSaveButton_Close(object sender, EventArgs e)
	{
		// Converts each rectangle back to 0..1 units and stores it in the zone at the same index.
		for (int i = 0; i < _detectAreaList.Count; i++)
		{
			ResizableDragItem dRct = _detectAreaList[i];
			Rect rect = getScalledPif(dRct.ItemRectangle);
			_detectZoneCollection[i].Zone = rect;
		}
        // DetectionAreas is rebuilt from the collection so deleted zones are dropped and the order
        // matches ZoneList.
        settings.DetectionAreas.Clear();
        foreach (var zone in _detectZoneCollection)
        {
            settings.DetectionAreas.Add(zone);
        }
        settings.HumanRect = getScalledPif(_detectAreaItem.DragBox);
		// Non-numeric total text makes Convert.ToInt32 throw here, before _needSaveSettings is set
		// and before Close.
		settings.CntMaxTotal = Convert.ToInt32(MaxTotalBox.Text);
		settings.CntMedTotal = Convert.ToInt32(MedTotalBox.Text);
		_needSaveSettings = true;
		this.Close();
	}

    private void makeDetectHumanItem(Rect rect)
    {
        _detectAreaItem = createDetectHumanItem(rect);
    }

    /// <summary>
    /// Adds the rectangle and the zone at the same time, which keeps the two lists index-aligned.
    /// </summary>
    private void makeDetectAreaIncOptions(DetectZoneDef dz)
    {
        ResizableDragItem ditem = createDetectAreaItem(dz.Zone);
        _detectAreaList.Add(ditem);
        _detectZoneCollection.Add(dz);
        initStandingPeopleDetectCamera(dz);
    }

    /// <summary>
    /// Only turning standing mode on changes the text boxes; the time is shown in whole seconds,
    /// and Convert.ToInt32 rounds halves to the even number (12.5 becomes 12).
    /// </summary>
    private void initStandingPeopleDetectCamera(DetectZoneDef dz)
    {
        CountGrid.IsEnabled = !dz.StandingPeopleMode;
        StandingPanel.IsEnabled = dz.StandingPeopleMode;
        if (dz.StandingPeopleMode)
        {
            MaxTotalBox.Text = "0";
            StandingTimeBox.Text = Convert.ToInt32(dz.StandingPeopleTime.TotalSeconds).ToString();
        }
    }

	/// <summary>
	/// Generate a pif "Rect" from a drawned rectangle.
	/// The output is scalled (divided by the canvas width and height)
	/// </summary>
	private Rect getScalledPif(Rectangle r)
	{
		// Example on a 640 × 480 canvas: a rectangle at 160,120 of size 320 × 240 becomes 0.25,
		// 0.25, 0.5, 0.5.
		double x = Canvas.GetLeft(r);
		double y = Canvas.GetTop(r);
		double width = r.ActualWidth;
		double height = r.ActualHeight;
		Rect rect = new Rect(x, y, width, height);
		rect.Scale(1 / DetectionCanvas.ActualWidth, 1 / DetectionCanvas.ActualHeight);
		return rect;
	}

	/// <summary>
	/// Create a ResizableDragItem for a detection zone. The dragging is allowed inside the canvas.
	/// </summary>
	private ResizableDragItem createDetectAreaItem(Rect r)
	{
		Rectangle rectangle = new Rectangle();
		Rect rect = new Rect(r.X, r.Y, r.Width, r.Height);
		// The reverse of getScalledPif: 0.25 of a 640-pixel-wide canvas gives an X of 160; the
		// bounds passed next are the whole canvas.
		rect.Scale(DetectionCanvas.ActualWidth, DetectionCanvas.ActualHeight);
		ResizableDragItem item = new ResizableDragItem(rectangle, rect, DetectionCanvas, new Rect(0, 0, DetectionCanvas.ActualWidth, DetectionCanvas.ActualHeight));
		item.ItemRectangle.DragOver += new DragEventHandler(pictureBox_DragOver);
		item.ItemRectangle.Drop += new DragEventHandler(pictureBox_Drop);
        // DragOver and Drop are also hooked on the first three resize handles, so drags that pass
        // over a handle still reach the canvas handlers.
        for (int i = 0; i < 3; i++)
        {
            item.ResizeHandles[i].DragOver += new DragEventHandler(pictureBox_DragOver);
            item.ResizeHandles[i].Drop += new DragEventHandler(pictureBox_Drop);
        }
		return item;
	}

	/// <summary>
	/// Create a ResizableDragBox for the person size rectangle. The dragging is allowed inside the canvas.
	/// </summary>
	private ResizableDragBox createDetectHumanItem(Rect r)
	{
		Rectangle rectangle = new Rectangle();
		Rect rect = new Rect(r.X, r.Y, r.Width, r.Height);
		// Same scaling as for zones, but the item is a ResizableDragBox and its handles come from
		// Handles.
		rect.Scale(DetectionCanvas.ActualWidth, DetectionCanvas.ActualHeight);
		ResizableDragBox item = new ResizableDragBox(rectangle, rect, DetectionCanvas, new Rect(0, 0, DetectionCanvas.ActualWidth, DetectionCanvas.ActualHeight));
		item.DragBox.DragOver += new DragEventHandler(pictureBox_DragOver);
		item.DragBox.Drop += new DragEventHandler(pictureBox_Drop);
        for (int i = 0; i < 3; i++)
        {
            item.Handles[i].DragOver += new DragEventHandler(pictureBox_DragOver);
            item.Handles[i].Drop += new DragEventHandler(pictureBox_Drop);
        }
		return item;
	}

    /// <summary>
    /// Repaints the highlight and then notifies all six per-zone properties, because their values
    /// depend on SelectedIndex and the bindings would not re-read them otherwise.
    /// </summary>
    private void _detectAreaListItmes_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        paintRects();
        // The count and standing-mode properties are re-read on selection change.
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs("StMaxCnt"));
            PropertyChanged(this, new PropertyChangedEventArgs("StMedCnt"));
            PropertyChanged(this, new PropertyChangedEventArgs("StandingMode"));
            PropertyChanged(this, new PropertyChangedEventArgs("StandingModeTime"));
            PropertyChanged(this, new PropertyChangedEventArgs("StandingModeSensitivity"));
            PropertyChanged(this, new PropertyChangedEventArgs("StandAlgorithm"));
        }
    }

    /// <summary>
    /// Clicking the standing-mode check box marks the person box as selected again.
    /// </summary>
    private void StandingModeCheckBox_Click(object sender, RoutedEventArgs e)
    {
        _detectAreaItem.SetSelected(true);
    }

}
