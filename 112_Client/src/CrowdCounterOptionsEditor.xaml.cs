/*
 * A dialog for editing detection zones drawn over a live video frame. The constructor takes a
 * settings object, and Window_Loaded turns each stored area into a ZoneResizer on ZoneCanvas plus
 * an entry in _zones. Those two lists stay index-aligned, so ZoneList's selected index addresses
 * both. UpdateFrame paints incoming frames while playback is on. Saving converts each resizer's
 * shape from canvas pixels back to fractions of the canvas size, replaces the settings'
 * DetectionAreas and raises NeedSaveSettings before closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using CrowdCounter.Client;
using CrowdCounter.Common;
using GUISDK.Controls;
using Localization;

/// <summary>
/// Interaction logic for CrowdCounterOptionsEditor.xaml
/// </summary>
public partial class CrowdCounterOptionsEditor : Window, System.ComponentModel.INotifyPropertyChanged
{
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// WPF measures in device-independent units at 96 per inch, so this value is the frame bitmap's
    /// DPI and the base that _setDpi scales.
    /// </summary>
    const double _C_APP_DEF_DPI = 96.0;

    /// <summary>
    /// Bgr24 means 24 bits per pixel, and UpdateFrame drops any frame reported with another depth.
    /// </summary>
    static readonly PixelFormat _PixFormat     = PixelFormats.Bgr24;
    readonly         BitmapPalette _BmpPalette = BitmapPalettes.WebPalette;
    double _dpiX = _C_APP_DEF_DPI;
    double _dpiY = _C_APP_DEF_DPI;

    // settings
    readonly CrowdCounterSettings _settings;
    /// <summary>
    /// This is the editor's own settings object, which Button_SaveConfig rewrites. Callers read it
    /// only when NeedSaveSettings is true.
    /// </summary>
    public CrowdCounterSettings Settings
    {
        get { return _settings; }
    }
    /// <summary>
    /// Entry i here and entry i in _zones describe the same zone. Adding and removing change both
    /// lists at the same index, and _restZoneSelection and Button_SaveConfig rely on that
    /// alignment.
    /// </summary>
    readonly List<ZoneResizer>                   _zonesSelectors = new List<ZoneResizer>();
    readonly ObservableCollection<DetectZoneDef> _zones         = new ObservableCollection<DetectZoneDef>();
    public ObservableCollection<DetectZoneDef> Zones
    {
        get { return _zones; }
    }

    /// <summary>
    /// Only the add button checks this cap. Areas loaded from settings in Window_Loaded are added
    /// without it.
    /// </summary>
    const int _C_MAX_ZONE_COUNT = 6;

    bool _needSaveSettings    = false;
    /// <summary>
    /// Starts true, so frames show as soon as the dialog opens. The play button toggles it.
    /// </summary>
    bool _needProcessingFrame = true;
    public bool NeedSaveSettings
    {
        get { return _needSaveSettings; }
    }
    #region Editor
    /// <summary>
    /// Kept across frames and reused for as long as incoming frames keep the same width and height.
    /// </summary>
    WriteableBitmap _frameImage = null;
    public CrowdCounterOptionsEditor( CrowdCounterSettings settings)
    {
        InitializeComponent();
        // Bindings in the markup, such as StMaxCnt, resolve against the editor itself.
        DataContext = this;

        _setDpi();

        // A null argument starts from DefaultSettings(). Otherwise a new CrowdCounterSettings is
        // built from the one passed in.
        _settings = settings == null ? CrowdCounterSettings.DefaultSettings() : new CrowdCounterSettings(settings);

    }
    /// <summary>
    /// Text form of the selected zone's CntMax, and empty when nothing is selected. The setter
    /// keeps the old value when parsing fails: "abc" leaves 100 in place, while "250" sets 250.
    /// Reading uses the invariant culture, but parsing uses the current one.
    /// </summary>
    public string StMaxCnt
    {
        get
        {
            int index = _GetSelectZoneIndex();
            return _IsValidSelectZone() ? _zones[index].CntMax.ToString(CultureInfo.InvariantCulture) : "";
        }
        set
        {
            if (_IsValidSelectZone())
            {
                int count = 0;
                bool success = Int32.TryParse(value, out count);
                int index = _GetSelectZoneIndex();
                if (success) _zones[index].CntMax = count;
            }
        }
    }
    /// <summary>
    /// получить кадр на обработку
    /// </summary>
    public void UpdateFrame(int width, int height, int offset, int stride, byte[] pixels, int bitsPerPixel)
    {
        // Frames are ignored while playback is paused.
        if (!_needProcessingFrame) return;
        if (bitsPerPixel != _PixFormat.BitsPerPixel) return;
        // When there is no bitmap yet or the size changed, a blank bitmap of the new size is
        // created and this call's pixels are not written. The image fills from the next frame of
        // that size.
        bool isValidImage = _frameImage != null && _frameImage.PixelWidth == width && _frameImage.PixelHeight == height;
        if (!isValidImage)
            _frameImage = new WriteableBitmap(width, height, _C_APP_DEF_DPI, _C_APP_DEF_DPI, _PixFormat, null);
        else
            _frameImage.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, offset);

        // The source is reassigned on every accepted frame.
        FrameImage.Source = _frameImage;
    }
    int _GetSelectZoneIndex()
    {
        // SelectedIndex is -1 when nothing is selected, which _IsValidSelectZone and the handlers
        // test for.
        return ZoneList.SelectedIndex;
    }
    int _ZoneCount()
    {
        return ZoneList.Items.Count;
    }
    bool _IsValidSelectZone()
    {
        return _ZoneCount() > 0 && _GetSelectZoneIndex() >= 0 ;
    }
    void _setDpi()
    {
        // Scale factors come from the main window's presentation source. If that window is not yet
        // shown, the source is null and both values stay at 96.
        var source = PresentationSource.FromVisual(Application.Current.MainWindow);
        if (source != null && source.CompositionTarget != null)
        {
            Matrix m = source.CompositionTarget.TransformToDevice;
            // M11 and M22 are the device scale factors, so a factor of 1.5 gives 96 × 1.5 = 144.
            // Both fields start at 96, which makes the two forms equal on the single call from the
            // constructor.
            _dpiX = _C_APP_DEF_DPI * m.M11;
            _dpiY *= m.M22;
        }
    }
    #endregion

    #region Handlers
    void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Keeps only the canvas's first child, and every zone shape and handle is added after it.
        ZoneCanvas.Children.RemoveRange(1, ZoneCanvas.Children.Count - 1);
        foreach (var zone in _settings.DetectionAreas)
        {
            _AddZone(zone);
        }
        ZoneList.ItemsSource = _zones;
        if (_zones.Count > 0) ZoneList.SelectedIndex = 0;
    }
    void _restZoneSelection()
    {
        // Relies on selector i matching list item i: the selected zone is drawn red at thickness
        // 6, and the others yellow at thickness 1.
        for (int i = 0; i < _zonesSelectors.Count; i++)
        {
            ZoneResizer z = _zonesSelectors[i];
            if (i == _GetSelectZoneIndex())
            {
                z.Highlight(System.Windows.Media.Colors.Red, 6, true);
            }
            else
            {
                z.Highlight(System.Windows.Media.Colors.Yellow, 1, false);
            }
        }
    }
    #endregion

    #region Frame control
    void _OnFramePlay(object sender, RoutedEventArgs e)
    {
        // The button label shows the action the next click will perform.
        if (_needProcessingFrame) _StopProcessingFrame();
        else				      _StartProcessingFrame();
    }
    void _StopProcessingFrame() {
        _needProcessingFrame   = false;
        PlayToggle.Content = Localization.Strings.Plugins.CrowdCounter.ConfPlayFrame;
    }
    void _StartProcessingFrame()
    {
        _needProcessingFrame = true;
        PlayToggle.Content = Localization.Strings.Plugins.CrowdCounter.ConfStopFrame;
    }
    #endregion

    #region Zones Control
    private void _AddZone(object sender, RoutedEventArgs e)
    {
        // New zones are centred: the rectangle (0.4, 0.4, 0.2, 0.2) on a 640×480 canvas becomes
        // 256,192 with size 128×96. The name suffix is the current count, so names can repeat
        // after a removal.
        if (_zones.Count >= _C_MAX_ZONE_COUNT) return;
        var zone = new DetectZoneDef {                    
                                          Name   = Localization.Strings.Plugins.CrowdCounter.DefaultZoneName + " " + _zones.Count,
                                          Zone   = new Rect(0.4, 0.4, 0.2, 0.2),
                                          CntMax = 100
                                      };
        _AddZone(zone);
    }
    private void _RemoveZone(object sender, RoutedEventArgs e)
    {
        int index = _GetSelectZoneIndex();
        if (index < 0 || index >= _zones.Count) return;
        // The shape and its four handles are taken off the canvas first. The entry at the same
        // index is then removed from both lists to keep them aligned.
        var rect = _zonesSelectors[index];
        ZoneCanvas.Children.Remove(rect.zoneShape);
        for (int i = 0; i < 4; i++)
            ZoneCanvas.Children.Remove(rect.handles[i]);
        _zones.RemoveAt(index);
        _zonesSelectors.RemoveAt(index);
        if (_zones.Count > 0) ZoneList.SelectedIndex = 0;
    }
    void _ResetZone( object sender, RoutedEventArgs e )
    {
        int index = _GetSelectZoneIndex();
        if (index < 0) return;
        // Stretches the selected resizer over the whole canvas, clears any drag mode and calls
        // DragTo at the origin.
        ZoneResizer z = _zonesSelectors[index];
        z.left = 0;
        z.top = 0;
        z.width  = ZoneCanvas.ActualWidth;
        z.height = ZoneCanvas.ActualHeight;
        z.CurrentDragMode = DragMode.None;
        z.DragTo( new Point( 0, 0 ) );
    }
    #endregion

    #region Drag/Drop zone support
    void _OnRectangleDragOver( object sender, DragEventArgs e )
    {
        // Only drags carrying a Rectangle are handled. The selected zone's resizer follows the
        // pointer in canvas coordinates, whichever rectangle is being dragged.
        var rect = e.Data.GetData(typeof(System.Windows.Shapes.Rectangle)) as System.Windows.Shapes.Rectangle;
        if (rect == null) return;
        int index = _GetSelectZoneIndex();
        if (index < 0) return;
        Point p = e.GetPosition(ZoneCanvas);
        _zonesSelectors[index].DragTo(p);
    }
    void _OnFrameDragLeave(object sender, DragEventArgs e)
    {
        Point p = e.GetPosition(ZoneCanvas);
        // DragLeave also fires when the pointer crosses between child elements, so a drag ends
        // only when the pointer is truly outside the canvas. The right and bottom edges count as
        // outside.
        if (_IsInsideFramePos(p)) return;
        var rect = e.Data.GetData(typeof(System.Windows.Shapes.Rectangle)) as System.Windows.Shapes.Rectangle;
        if (rect == null) return;
        int index = _GetSelectZoneIndex();
        if (index < 0) return;
        _zonesSelectors[index].EndDrag();
    }
    bool _IsInsideFramePos(Point p)
    {
        return p.X >= 0 && p.X < ZoneCanvas.ActualWidth && p.Y >= 0 && p.Y < ZoneCanvas.ActualHeight;
    }
    void _OnFrameDrop( object sender, DragEventArgs e )
    {
        var rect = e.Data.GetData(typeof(System.Windows.Shapes.Rectangle)) as System.Windows.Shapes.Rectangle;
        if (rect == null) return;
        int index = _GetSelectZoneIndex();
        if (index < 0) return;
        // A drop ends the drag of the selected zone, whichever shape received it.
        _zonesSelectors[index].EndDrag( );
    }
    #endregion

    #region Dialog control

    void _OnCloseWindow(object sender, EventArgs e)
    {
        Close();
    }
    private void Button_SaveConfig(object sender, EventArgs e)
    {
        // Shapes are stored in canvas pixels and zones in fractions, so each shape is normalised
        // back before DetectionAreas is rebuilt in list order. Closing by any other path leaves
        // NeedSaveSettings false.
        for (int i = 0; i< _zonesSelectors.Count; i++ )
        {
            ZoneResizer rect = _zonesSelectors[i];
            Rect zone = _NormzRectangle( rect.zoneShape );
            _zones[i].Zone = zone;
        }
        _settings.DetectionAreas.Clear();
        foreach (var zone in _zones)
            _settings.DetectionAreas.Add(zone);

        _needSaveSettings = true;
        Close();
    }
    #endregion

    #region Zone common control
    void _AddZone(DetectZoneDef zone)
    {
        // The resizer is created from the zone's fractions at the current canvas size before
        // either list grows, so both lists gain their entry together.
        var selector = _CreateDetectRectangle( zone.Zone);
        _zonesSelectors.Add(selector);
        _zones.Add(zone);
        ZoneList.SelectedIndex = _zones.Count - 1;            
    }

    /// <summary>
    /// Divides by the canvas size: a left edge of 256 on a 640-wide canvas gives 0.4. A canvas of
    /// zero size yields infinite values.
    /// </summary>
    Rect _NormzRectangle(Rectangle rect)
    {
        var left = Canvas.GetLeft(rect);
        var top  = Canvas.GetTop(rect);
        var width  = rect.ActualWidth;
        var height = rect.ActualHeight;
        var r = new Rect( left, top, width, height );
        r.Scale(1.0 / ZoneCanvas.ActualWidth, 1.0 / ZoneCanvas.ActualHeight);
        return r;
    }
    ZoneResizer _CreateDetectRectangle(Rect zone)
    {
        var rect = new Rectangle();
        var newZone = new Rect(zone.X, zone.Y, zone.Width, zone.Height);
        // Fractions become pixels here, so this depends on ZoneCanvas having been laid out. At
        // zero size every zone collapses to a point.
        newZone.Scale(ZoneCanvas.ActualWidth, ZoneCanvas.ActualHeight);
        var selector = new ZoneResizer( rect, newZone, 
                                        ZoneCanvas, 
                                        new Rect(0, 0, ZoneCanvas.ActualWidth, ZoneCanvas.ActualHeight));
        // The shape and its four handles all forward drag-over and drop events, so the pointer
        // over a zone still drives the drag.
        selector.zoneShape.DragOver += _OnRectangleDragOver;
        selector.zoneShape.Drop     += _OnFrameDrop;
        for (int i = 0; i < 4; i++)
        {
            selector.handles[i].DragOver += _OnRectangleDragOver;
            selector.handles[i].Drop     += _OnFrameDrop;
        }
        return selector;
    }
    #endregion
    private void _OnChangeZone()
    {
        // Re-highlights the zones and notifies the bindings so they re-read values for the newly
        // selected zone.
        _restZoneSelection();
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("StMaxCnt"));
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedZone"));
        }
    }
    private void _OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Raised by ZoneList whenever its selection changes, including the changes made by add,
        // remove and load.
        _OnChangeZone();
    }
}
