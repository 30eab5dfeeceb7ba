/*
 * Edits crowd-counter detection zones drawn over a camera frame. Settings are taken as a new
 * instance, or defaults if null. On load, each zone becomes a DraggableRegion on ZoneCanvas and a
 * DetectZoneDef in the list bound to ZoneListBox, and the two lists share indexes. The list box
 * selection decides which region is highlighted, dragged, reset or deleted, and which counts
 * StMaxCnt and StMedCnt read and write. Saving turns each region's canvas rectangle back into
 * fractions of the canvas size, replaces the settings' areas, sets NeedSaveSettings and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using CrowdCounter;
using CrowdCounter.Common;
using CrowdCounter.Client;
using Localization;
using Strings = Localization.Strings;

public partial class CrowdCounterOptionsEditor : INotifyPropertyChanged
{
    /// <summary>
    /// Nominal 96 DPI, used for the frame bitmap and as the base that InitDpi scales by the device
    /// transform.
    /// </summary>
    private const double Dpix = 96;
    /// <summary>
    /// Enforced only by AddNewAreaClick; zones loaded from settings in the Loaded handler are added
    /// without this cap.
    /// </summary>
    private const int MaxZonesCnt = 6;
    private readonly CrowdCounterSettings _settings;
    private WriteableBitmap _writeableBitmap;
    /// <summary>
    /// Set only by the save handler, so a caller reading NeedSaveSettings after the window closes
    /// can tell save from cancel.
    /// </summary>
    private bool _needSaveParams;
    /// <summary>
    /// While false, UpdateFrame returns at once, so the last shown image stays frozen.
    /// </summary>
    private bool _showFrame = true;
    private readonly BitmapPalette _bitmapPalette = BitmapPalettes.WebPalette;
    /// <summary>
    /// 24 bits per pixel; UpdateFrame drops any frame whose bitsPerPixel differs.
    /// </summary>
    private static readonly PixelFormat PixFmt = PixelFormats.Bgr24;

    public CrowdCounterOptionsEditor(CrowdCounterSettings settings)
    {
        InitializeComponent();

        DataContext = this;

        InitDpi();

        // A null argument falls back to DefaultSettings; otherwise a new instance is built from
        // the given one.
        _settings = settings == null
            ? CrowdCounterSettings.DefaultSettings() 
            : new CrowdCounterSettings(settings);

    }

    private double _dpiX = Dpix;
    private double _dpiY = Dpix;

    /// <summary>
    /// Index i here, _settingsData[i] and ZoneListBox item i describe the same zone; every add and
    /// delete changes both lists at the same index.
    /// </summary>
    private readonly List<DraggableRegion> _zoneAdjusters = new List<DraggableRegion>();
    private readonly ObservableCollection<DetectZoneDef> _settingsData = new ObservableCollection<DetectZoneDef>();

    //Доступ к текущим настройкам (из GUI)
    public CrowdCounterSettings Settings
    {
        get { return _settings; }
    }

    // Возвращает признак сохранения параметров.
    public bool NeedSaveSettings
    {
        get { return _needSaveParams; }
    }

    #region Of data context

    //Биндится к свойству Text (Содержимое) в TextBox для поля ввода максимального количества людей
    public string StMaxCnt
    {
        get
        {
            int ind = GetSelectedAreaIndex();
            // Formatted with the invariant culture; with no selection or an empty list the text
            // box shows an empty string.
            return IsCorrectSelectedArea() ? _settingsData[ind].CntMax.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
        }
        set
        {
            if (IsCorrectSelectedArea())
            {
                int sTmp;
                // Text that does not parse as an int is ignored and the old value stays, e.g.
                // "12a" keeps the current CntMax; negative numbers such as "-5" parse and are
                // stored.
                bool isSuccess = int.TryParse(value, out sTmp);
                var ind = GetSelectedAreaIndex();
                if (isSuccess) _settingsData[ind].CntMax = sTmp;
            }
        }
    }

    // Биндится к свойству Text (Содержимое) в TextBox для поля ввода среднего количества людей
    public string StMedCnt
    {
        get
        {
            int ind = GetSelectedAreaIndex();
            return IsCorrectSelectedArea() ? _settingsData[ind].CntMed.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
        }
        set
        {
            if (IsCorrectSelectedArea())
            {
                int sTmp;
                bool isSuccess = int.TryParse(value, out sTmp);
                var ind = GetSelectedAreaIndex();
                // Same parsing rule as StMaxCnt: unparsable text leaves CntMed unchanged.
                if (isSuccess) _settingsData[ind].CntMed =  sTmp;
            }
        }
    }
    #endregion

    private int GetSelectedAreaIndex()
    {
        return ZoneListBox.SelectedIndex;
    }

    private int GetItemsCount()
    {
        return ZoneListBox.Items.Count;
    }

    private bool IsCorrectSelectedArea()
    {
        // SelectedIndex is -1 when nothing is selected, so both checks are needed before indexing
        // _settingsData.
        return GetItemsCount() > 0 && GetSelectedAreaIndex() >= 0;
    }

    // Инициализация DPI для преобразования размеров окна
    private void InitDpi()
    {
        // обработка DPI экрана
        PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
        if (source != null && source.CompositionTarget != null)
        {
            var m = source.CompositionTarget.TransformToDevice;
            // The transform's M11 is the device scale, e.g. M11 = 1.25 gives _dpiX = 96 × 1.25 =
            // 120.
            _dpiX = Dpix * m.M11;
            _dpiY = _dpiY * m.M22;
        }
    }

    // Обработка загрузки окна
    private void CrowdCounterOptionsEditorLoaded(object sender, RoutedEventArgs e)
    {
        // Keeps the first canvas child and removes all others before zone shapes are rebuilt from
        // the settings.
        ZoneCanvas.Children.RemoveRange(1, ZoneCanvas.Children.Count - 1);

        foreach (DetectZoneDef zs in _settings.DetectionAreas)
        {
            // Regions are sized from the canvas's current ActualWidth and ActualHeight, e.g. a
            // zone (0.4, 0.4, 0.2, 0.2) on a 500×300 canvas becomes (200, 120, 100, 60).
            AddNewArea(zs);
        }
        ZoneListBox.ItemsSource = _settingsData;
        // Selecting the first zone lets the highlight and the count boxes show a zone right away.
        if(_settingsData.Count > 0)
            ZoneListBox.SelectedIndex = 0;
        ShowSelectedRect();
    }

    // Изменяет цвета зон детектов
    private void ShowSelectedRect()
    {
        for (int i = 0; i < _zoneAdjusters.Count; i++)
        {
            var zs = _zoneAdjusters[i];

            if (i == GetSelectedAreaIndex())
            {
                // The selected zone is drawn red with thickness 6; all others yellow with
                // thickness 1.
                zs.Highlight(Colors.Red, 6, true);
            }
            else
            {
                zs.Highlight(Colors.Yellow, 1, false);
            }
        }
    }

    // Показать изображение с камеры
    public void UpdateFrame(int width, int height, int offset, int stride, byte[] data, int bitsPerPixel)
    {
        if (!_showFrame) return;
        

        if (bitsPerPixel != PixFmt.BitsPerPixel) return;

        // The bitmap is recreated only when the frame size changes; otherwise the existing one is
        // reused and refilled by WritePixels from data starting at offset, stride bytes per row.
        bool isNewSize = _writeableBitmap == null || _writeableBitmap.PixelWidth != width ||
                         _writeableBitmap.PixelHeight != height;

        if (isNewSize)
            _writeableBitmap = new WriteableBitmap(width, height, Dpix, Dpix, PixFmt, null);
        else
            _writeableBitmap.WritePixels(new Int32Rect(0, 0, width, height), data, stride, offset);


        FrameImage.Source = _writeableBitmap;
    }

    // Обработка кнопки смены картинки (показ кадров / Сделать кадр)
    private void ButShowFrameClick(object sender, RoutedEventArgs e)
    {
        // Showing frames → freeze and offer "play"; frozen → resume and offer "stop".
        if (_showFrame)
            SetFrameGrabber();
        else 
            SetShowFrame();
    }

    private void SetFrameGrabber()
    {
        _showFrame = false;
        ToggleFrameButton.Content = Localization.Strings.Plugins.CrowdCounter.ConfPlayFrame;
    }

    private void SetShowFrame()
    {
        _showFrame = true;
        ToggleFrameButton.Content = Localization.Strings.Plugins.CrowdCounter.ConfStopFrame;
    }

    // Обработка события кнопки добавления области
    private void AddNewAreaClick(object sender, RoutedEventArgs e)
    {
        // Clicks beyond six zones are ignored without notice.
        if(_settingsData.Count >= MaxZonesCnt)
            return;

        // Создаём новый элемент
        var zs = new DetectZoneDef
        {
            Name = Strings.Plugins.CrowdCounter.DefaultZoneName + " " + _settingsData.Count, 
            Zone = new Rect(0.4, 0.4, 0.2, 0.2),
            CntMed = 50,
            CntMax = 100
        };


        AddNewArea(zs);
        // Selects the new zone, the last item, so it is highlighted and its counts are edited
        // next.
        ZoneListBox.SelectedIndex = _settingsData.Count - 1;
    }

    // Обработка события кнопки удаления области
    private void DeleteAreaClick(object sender, RoutedEventArgs e)
    {
        int ind = GetSelectedAreaIndex();

        if (ind < 0 || ind >= _settingsData.Count)
            return;

        var zs = _zoneAdjusters[ind];

        ZoneCanvas.Children.Remove(zs.BodyRectangle);
        // Each region puts its body rectangle and four handles on the canvas; all five must be
        // removed or stale shapes stay visible.
        for (int i = 0; i < 4; ++i)
        {
            ZoneCanvas.Children.Remove(zs.Handles[i]);
        }
        
        // Both lists lose the same index so they stay aligned with each other and the list box.
        _settingsData.RemoveAt(ind);
        _zoneAdjusters.RemoveAt(ind);

        // After a delete the selection jumps to the first zone, not to a neighbour.
        if(_settingsData.Count > 0)
            ZoneListBox.SelectedIndex = 0;
    }

    // Возвращает область в исходное положение
    private void ResetAreaClick(object sender, RoutedEventArgs e)
    {
        int ind = GetSelectedAreaIndex();
        if(ind < 0)
            return;
        var zs = _zoneAdjusters[ind];
        // Stretches the selected region over the whole canvas at its current size.
        zs.Left = 0;
        zs.Top = 0;
        zs.Width = ZoneCanvas.ActualWidth;
        zs.Height = ZoneCanvas.ActualHeight;
        zs.Mode = DragMode.None;
        zs.DragTo(new Point(0,0));
    }

    // Событие перетаскивания в канвасе
    private void DragOverNOnDrop(object sender, DragEventArgs e)
    {
        // Проверяем, тот ли тип данных у перетаскиваемых данных
        Rectangle rect = (e.Data.GetData(typeof(Rectangle)) as Rectangle);

        // Only drags that carry a Rectangle are handled; other drag data is ignored.
        if (rect == null)
            return;
        int ind = GetSelectedAreaIndex();
        if(ind < 0)
            return;
        // Позиция курсора в методе получения данных
        Point pos = e.GetPosition(ZoneCanvas);

        // The selected zone always moves, whichever of its shapes is under the cursor.
        var zs = _zoneAdjusters[ind];
        zs.DragTo(pos);
    }

    // Событие при выводе курсора мыши из области в Canvas-е, просто вызывает обработчик отпускания кнопки мыши
    private void QuitFrameDrag(object sender, DragEventArgs e)
    {
        // Позиция курсора в методе получения данных
        Point pos = e.GetPosition(ZoneCanvas);
        // Inside the canvas this is an ordinary drag-over; only leaving the canvas ends the drag
        // as if dropped.
        if (IsPointInCanvas(pos))
            return;

        QuitDrag(sender, e);
    }

    // Проверяет, находится ли точка в пределах Canvas-а
    private bool IsPointInCanvas(Point pos)
    {
        // Right and bottom edges are exclusive: x equal to ActualWidth counts as outside.
        return !(pos.X < 0 || pos.X >= ZoneCanvas.ActualWidth ||
                    pos.Y < 0 || pos.Y >= ZoneCanvas.ActualHeight);
    }

    // Событие при отпускании кнопки мыши в области перетаскивания детекта
    private void QuitDrag(object sender, DragEventArgs e)
    {
        // Проверяем, тот ли тип данных у перетаскиваемых данных
        Rectangle rect = (e.Data.GetData(typeof(Rectangle)) as Rectangle);

        if (rect == null)
            return;

        int ind = GetSelectedAreaIndex();
        if (ind < 0)
            return;

        // A drop ends the drag by calling CaptureOrigin on the selected region.
        _zoneAdjusters[ind].CaptureOrigin();
    }

    // Обработка кнопки отмены. Окно закрывается без сохранения параметров
    private void CrowdCounterOptionsEditorClosed(object sender, EventArgs e)
    {
        Close();
    }

    // Обработка события кнопки сохранения параметров. Окно закрывается
    private void ButSaveMyParamsClick(object sender, EventArgs e)
    {
        // Relies on the index alignment: region i supplies the new Zone for _settingsData[i].
        for (int i = 0; i < _zoneAdjusters.Count; i++)
        {
            var area = _zoneAdjusters[i];
            var dAreaCoord = TranslateRectangleAbsToRel(area.BodyRectangle);
            _settingsData[i].Zone = dAreaCoord;
        }
        // The settings' area list is replaced outright, so deleted zones disappear and the order
        // follows the list box.
        _settings.DetectionAreas.Clear();
        foreach (DetectZoneDef sadzV in _settingsData)
        {
            _settings.DetectionAreas.Add(sadzV);
        }
        _needSaveParams = true;
        Close();
    }

    private void AddNewArea(DetectZoneDef zs)
    {
        // The region is built and appended before the data item, keeping both lists the same
        // length.
        var zoneAdjuster = BuildZone(zs.Zone);

        _zoneAdjusters.Add(zoneAdjuster);
        _settingsData.Add(zs);
    }

    // Расчёт области по относительным координатам
    private Rect TranslateRectangleAbsToRel(Rectangle rect)
    {
        double tmpiX = Canvas.GetLeft(rect);
        double tmpiY = Canvas.GetTop(rect);
        double wd = rect.ActualWidth;
        double hd = rect.ActualHeight;

        var dRect = new Rect(tmpiX, tmpiY, wd, hd);
        // Divides by the canvas size, e.g. left 200, top 120, 100×60 on a 500×300 canvas gives
        // (0.4, 0.4, 0.2, 0.2); it uses the rectangle's rendered size.
        dRect.Scale(1 / ZoneCanvas.ActualWidth, 1 / ZoneCanvas.ActualHeight);
        return dRect;
    }

    // Расчёт прямоугольника по относительным координатам
    private DraggableRegion BuildZone(Rect rect)
    {
        var rc= new Rectangle();

        var rectTranslated = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        // The inverse of TranslateRectangleAbsToRel: relative coordinates are multiplied by the
        // canvas's current size.
        rectTranslated.Scale(ZoneCanvas.ActualWidth, ZoneCanvas.ActualHeight);
        var za = new DraggableRegion(rc, rectTranslated, ZoneCanvas, new Rect(0, 0, ZoneCanvas.ActualWidth, ZoneCanvas.ActualHeight));

        // The body and all four handles send DragOver and Drop to the same handlers, so dragging
        // any of them acts on the selected zone.
        za.BodyRectangle.DragOver += DragOverNOnDrop;
        za.BodyRectangle.Drop += QuitDrag;
        for (int i = 0; i < 4; i++)
        {
            za.Handles[i].DragOver += DragOverNOnDrop;
            za.Handles[i].Drop += QuitDrag;
        }
        return za;
    }

    private void LbParamsSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The highlight follows the new selection, and PropertyChanged makes the bindings re-read
        // StMaxCnt and StMedCnt for the newly selected zone.
        ShowSelectedRect();
        // обновляем свойства
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs("StMaxCnt"));
            PropertyChanged(this, new PropertyChangedEventArgs("StMedCnt"));
        }
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
}
