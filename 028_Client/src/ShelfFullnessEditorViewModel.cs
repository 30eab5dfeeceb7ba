/*
 * Backs an editor where shelf detection zones are drawn, tuned and checked against an empty-shelf
 * reference image. Three index-aligned lists describe the zones: Zones holds the editable zone
 * data, Shelves holds one row per zone for the shelf list, and _shelfContours holds a copy of each
 * zone's points for validation. Zone edits arrive as events from the polygon editor, and property
 * setters push threshold and interval changes into the selected zone. Capturing fetches an image
 * on a worker thread and stores it in the selected zone. Apply validates everything before raising
 * SettingsValidated, and ToSettings turns the zones back into settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using ShelfFullness.Common;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

[SuppressMessage("ReSharper", "PossiblyImpureMethodCallOnReadonlyVariable")]
internal sealed class ShelfFullnessEditorViewModel : BaseViewModel
{
    /// <summary>
    /// Pixel size of the most recently captured image, stored with that image in the selected zone.
    /// </summary>
    private Size _imageAutoSize;

    /// <summary>
    /// Empty-shelf image currently shown for the selected zone; null means nothing is drawn.
    /// </summary>
    private ImageData _shelfImage;
    /// <summary>
    /// Must stay index-aligned with Zones and Shelves, because removals and updates address all
    /// three by the same index.
    /// </summary>
    private readonly List<Point[]> _shelfContours = new List<Point[]>();
    private readonly IMessageBoxService _messageBoxService;
    private readonly ShelfImageFinder _shelfImageProvider;
    private readonly Guid _channelId;
    private readonly ICommand _captureEmptyShelfImageCommand;
    private readonly ICommand _setParametersForAllShelvesCommand;
    private readonly ICommand _applySettingsCommand;
    private ShelfZonesViewModel _shelfZoneEditorVM;

    public ShelfFullnessEditorViewModel(
        ShelfFullnessSettings shelfFullnessSettings,
        Guid channelId,
        IMessageBoxService messageBoxService,
        ShelfImageFinder shelfImageProvider)
    {
        _channelId = channelId;
        _messageBoxService = messageBoxService;
        _shelfImageProvider = shelfImageProvider;
        ShelfZoneEditorVm = new ShelfZonesViewModel();
        ShelfZoneEditorVm.ZoneAdded += OnZoneAdded;
        ShelfZoneEditorVm.ZoneDeleted += OnZoneRemoved;
        ShelfImageWithBoundsVm = new ShelfImageWithBoundsViewModel();

        // Shelves must exist before the next call, because assigning Zones there clears and
        // refills it.
        Shelves = new ObservableCollection<ShelfViewModel>();

        // Builds Zones from the stored detection zones, which in turn rebuilds Shelves and
        // _shelfContours.
        InitializeContourEditorVm(shelfFullnessSettings.DetectionZones);

        _captureEmptyShelfImageCommand = new RelayCommand(OnCaptureCommand);
        _setParametersForAllShelvesCommand = new RelayCommand(OnSetParametersForAllShelvesCommand);
        _applySettingsCommand = new RelayCommand(OnApplySettingsCommand);
        IsCaptureInProgress = false;
    }

    public event Action SettingsValidated;

    public Guid ChannelId => _channelId;

    public ICommand CaptureEmptyShelfImageCommand => _captureEmptyShelfImageCommand;

    public ICommand SetParametersForAllShelvesCommand => _setParametersForAllShelvesCommand;

    public ICommand ApplySettingsCommand => _applySettingsCommand;

    public ShelfZonesViewModel ShelfZoneEditorVm
    {
        get => _shelfZoneEditorVM;
        set => _shelfZoneEditorVM = value;
    }

    public bool IsCaptureInProgress
    {
        get => NotifyPropertyGet(() => IsCaptureInProgress);
        private set => NotifyPropertySet(() => IsCaptureInProgress, value);
    }

    public ShelfImageWithBoundsViewModel ShelfImageWithBoundsVm
    {
        get => NotifyPropertyGet(() => ShelfImageWithBoundsVm);
        private set => NotifyPropertySet(() => ShelfImageWithBoundsVm, value);
    }

    public ObservableCollection<ShelfViewModel> Shelves
    {
        get => NotifyPropertyGet(() => Shelves);
        set => NotifyPropertySet(() => Shelves, value);
    }

    /// <summary>
    /// Setting this loads the chosen zone's image, threshold and interval into the editor, so the
    /// value must index an existing zone.
    /// </summary>
    public int SelectedZoneIndex
    {
        get => NotifyPropertyGet(() => SelectedZoneIndex);
        set
        {
            NotifyPropertySet(() => SelectedZoneIndex, value);
            OnSelectedZoneIndexChanged();
        }
    }

    /// <summary>
    /// Replacing the whole collection rebuilds Shelves and _shelfContours from it, while item edits
    /// made elsewhere keep the lists aligned by hand.
    /// </summary>
    public ObservableCollection<ShelfZone> Zones
    {
        get => NotifyPropertyGet(() => Zones);
        set
        {
            NotifyPropertySet(() => Zones, value);
            OnShelvesEditorZonesChanged();
        }
    }

    /// <summary>
    /// Each change is written straight into the selected zone and its shelf row.
    /// </summary>
    public Threshold OperationThreshold
    {
        get => NotifyPropertyGet(() => OperationThreshold);
        set
        {
            NotifyPropertySet(() => OperationThreshold, value);
            OnOperationThresholdChanged();
        }
    }

    public CheckInterval UpdateInterval
    {
        get => NotifyPropertyGet(() => UpdateInterval);
        set
        {
            NotifyPropertySet(() => UpdateInterval, value);
            OnUpdateIntervalChanged();
        }
    }

    /// <summary>
    /// Converts each zone into a ShelfFullnessZone, copying its points into a new array so that
    /// later edits to the contour do not change the result.
    /// </summary>
    public ShelfFullnessSettings ToSettings()
    {
        var shelfFullnessZones = new List<ShelfFullnessZone>(Zones.Count);

        foreach (var shelfFullnessZone in Zones)
        {
            var detectionZone = new ShelfFullnessZone(
                shelfFullnessZone.Id,
                shelfFullnessZone.Contour.Points.ToArray(),
                shelfFullnessZone.Name,
                shelfFullnessZone.EmptinessThreshold,
                shelfFullnessZone.Interval,
                shelfFullnessZone.EmptyShelfImage,
                shelfFullnessZone.SourceImageSize);
            shelfFullnessZones.Add(detectionZone);
        }

        return new ShelfFullnessSettings(shelfFullnessZones);
    }

    /// <summary>
    /// Each ZonePolygon goes both into a ShelfZone and into the polygon editor, so both views share
    /// the same contour objects.
    /// </summary>
    private void InitializeContourEditorVm(
        IEnumerable<ShelfFullnessZone> detectionZones)
    {
        var zonePolygons = new ObservableCollection<ZonePolygon>();
        var zones = new ObservableCollection<ShelfZone>();

        foreach (var detectionZone in detectionZones)
        {
            var zonePolygon = new ZonePolygon(detectionZone.Id, detectionZone.Name, detectionZone.PolygonPoints);
            zonePolygons.Add(zonePolygon);

            var shelvesEditorContourPolygon = new ShelfZone(
                zonePolygon,
                detectionZone.EmptynessThreshold,
                detectionZone.CheckInterval,
                detectionZone.EmptyShelf,
                detectionZone.SourceImageSize);

            zones.Add(shelvesEditorContourPolygon);
        }

        // Assigning Zones here also fills Shelves and _shelfContours through the setter.
        Zones = zones;
        ShelfZoneEditorVm.SetZones(zonePolygons);
    }

    /// <summary>
    /// A new zone takes its threshold, interval and image size from the last zone, so new shelves
    /// match the previous one. The very first zone instead gets Threshold20, a 60-second interval
    /// and a 0x0 size. It starts with no empty-shelf image in either case.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    private void OnZoneAdded(ZonePolygon newZonePolygon)
    {
        Threshold threshold;
        CheckInterval interval;
        Size sourceImageSize;
        if (Zones.Count == 0)
        {
            threshold = ShelfFullness.Common.Threshold.Threshold20;
            interval = CheckInterval.CheckInterval60Sec;
            sourceImageSize = new Size(0, 0);
        }
        else
        {
            var lastContour = Zones.Last();
            threshold = lastContour.EmptinessThreshold;
            interval = lastContour.Interval;
            sourceImageSize = lastContour.SourceImageSize;
        }
        var newContour = new ShelfZone(newZonePolygon, threshold, interval, null, sourceImageSize);
        var newShelf = new ShelfViewModel(newContour.Name, newContour.EmptinessThreshold, newContour.Interval);
        // All three lists are appended together so they stay at the same index.
        Shelves.Add(newShelf);
        Zones.Add(newContour);
        _shelfContours.Add(newZonePolygon.Points.ToArray());
    }

    /// <summary>
    /// An unknown id leaves the lists unchanged. Otherwise the zone's position in Zones is found
    /// first and then used to remove the matching entries from Shelves and _shelfContours.
    /// </summary>
    private void OnZoneRemoved(Guid zoneId)
    {
        var shelfToRemove = Zones.FirstOrDefault(shelf => shelf.Id == zoneId);
        if (shelfToRemove == null)
        {
            return;
        }
        var index = Zones.IndexOf(shelfToRemove);

        Zones.Remove(shelfToRemove);
        Shelves.RemoveAt(index);
        _shelfContours.RemoveAt(index);
    }

    private void OnShelvesEditorZonesChanged()
    {
        Shelves.Clear();
        _shelfContours.Clear();
        foreach (var contour in Zones)
        {
            var newShelf = new ShelfViewModel(contour.Name, contour.EmptinessThreshold, contour.Interval);
            Shelves.Add(newShelf);
            _shelfContours.Add(contour.Contour.Points.ToArray());
        }
    }

    /// <summary>
    /// Zones are replaced with new ShelfZone instances rather than edited in place. This one keeps
    /// the selected zone's contour and settings and attaches the captured image and its size.
    /// </summary>
    private void UpdateSettingsForSelectedZone()
    {
        var selectedZone = Zones[SelectedZoneIndex];
        Zones[SelectedZoneIndex] = new ShelfZone(
            selectedZone.Contour,
            selectedZone.EmptinessThreshold,
            selectedZone.Interval,
            _shelfImage,
            _imageAutoSize);
        _shelfContours[SelectedZoneIndex] = selectedZone.Contour.Points.ToArray();
        DrawShelfImage();
    }

    /// <summary>
    /// Setting OperationThreshold and UpdateInterval here runs their change handlers. Those write
    /// the same values back into the selected zone and its shelf row.
    /// </summary>
    private void OnSelectedZoneIndexChanged()
    {
        var selectedZone = Zones[SelectedZoneIndex];
        _shelfImage = selectedZone.EmptyShelfImage;
        OperationThreshold = Zones[SelectedZoneIndex].EmptinessThreshold;
        UpdateInterval = Zones[SelectedZoneIndex].Interval;
        DrawShelfImage();
    }

    private void OnImageProviderNewImage(ShelfImageResult imageData)
    {
        _imageAutoSize = imageData.ImageSize;
        _shelfImage = imageData.Image;
        UpdateSettingsForSelectedZone();
    }

    /// <summary>
    /// The flag reports a capture in progress only while the worker runs. A null result leaves the
    /// zone and its image untouched. The zone editor's IsArchiveEnabled value is passed on as the
    /// refresh argument.
    /// </summary>
    [SuppressMessage("ReSharper", "AsyncVoidMethod")]
    private async void OnCaptureCommand(object obj)
    {
        var isShelfEmptyStateDetermined = ShelfZoneEditorVm.IsArchiveEnabled;
        IsCaptureInProgress = true;
        var image = await ProvideShelfImage(isShelfEmptyStateDetermined);
        IsCaptureInProgress = false;
        if (image != null)
        {
            OnImageProviderNewImage(image);
        }
    }

    /// <summary>
    /// Runs the search on the thread pool using the selected zone's contour. Any exception is
    /// logged and becomes a null result, so the caller never sees it.
    /// </summary>
    private Task<ShelfImageResult> ProvideShelfImage(bool refresh)
    {
        return Task.Run(
            () =>
            {
                try
                {
                    return _shelfImageProvider.FindShelfImage(Zones[SelectedZoneIndex].Contour, refresh);
                }
                catch (Exception ex)
                {
                    ShelfFullnessClientPlugin.Logger.LogException(ex, "Error occurred trying to find shelf image");
                    return null;
                }
            });
    }

    /// <summary>
    /// Copies the current threshold and interval to every zone and shelf row. Each zone keeps its
    /// own contour, empty-shelf image and source size.
    /// </summary>
    private void OnSetParametersForAllShelvesCommand(object obj)
    {
        for (var zoneIndex = 0; zoneIndex < Zones.Count; zoneIndex++)
        {
            var zone = Zones[zoneIndex];
            Zones[zoneIndex] = new ShelfZone(
                zone.Contour,
                OperationThreshold,
                UpdateInterval,
                zone.EmptyShelfImage,
                zone.SourceImageSize);

            Shelves[zoneIndex].Threshold = OperationThreshold;
            Shelves[zoneIndex].UpdateInterval = UpdateInterval;
        }
    }

    /// <summary>
    /// Names typed into the shelf rows are copied onto the contours first, so the validator sees
    /// the current names. Success raises SettingsValidated, and failure shows the validator's
    /// message as a warning.
    /// </summary>
    private void OnApplySettingsCommand(object obj)
    {
        SyncShelfNamesWothShelfContours();

        var validator = new ShelfImageValidator(Zones, _shelfContours);
        string errorMessage;
        var isValid = validator.TryValidate(out errorMessage);
        if (isValid)
        {
            SettingsValidated?.Invoke();
            return;
        }

        _messageBoxService.ShowWarning(errorMessage);
    }

    /// <summary>
    /// Converts the stored image to a bitmap source and overlays the selected zone's contour on it.
    /// With no image, the preview is cleared instead.
    /// </summary>
    private void DrawShelfImage()
    {
        if (_shelfImage == null)
        {
            ShelfImageWithBoundsVm.ShelfImage = null;
            return;
        }
        var bitmapSource = BitmapConverter.ToBitmapSource(ImageConversion.ToBitmap(_shelfImage));
        var contourBounds = Zones[SelectedZoneIndex].Contour.Points.ToArray();
        ShelfImageWithBoundsVm.SetShelfImage(contourBounds, bitmapSource);
    }

    /// <summary>
    /// Rebuilds the selected zone with the new threshold and keeps its shelf row in step.
    /// </summary>
    private void OnOperationThresholdChanged()
    {
        var selectedZone = Zones[SelectedZoneIndex];
        Zones[SelectedZoneIndex] = new ShelfZone(
            selectedZone.Contour,
            OperationThreshold,
            selectedZone.Interval,
            selectedZone.EmptyShelfImage,
            selectedZone.SourceImageSize);

        Shelves[SelectedZoneIndex].Threshold = OperationThreshold;
    }

    /// <summary>
    /// Rebuilds the selected zone with the new interval and keeps its shelf row in step.
    /// </summary>
    private void OnUpdateIntervalChanged()
    {
        var selectedZone = Zones[SelectedZoneIndex];
        Zones[SelectedZoneIndex] = new ShelfZone(
            selectedZone.Contour,
            selectedZone.EmptinessThreshold,
            UpdateInterval,
            selectedZone.EmptyShelfImage,
            selectedZone.SourceImageSize);
        Shelves[SelectedZoneIndex].UpdateInterval = UpdateInterval;
    }

    /// <summary>
    /// Relies on Shelves and Zones having the same order and count. Unlike the other updates, this
    /// one sets the name on the existing contour object.
    /// </summary>
    private void SyncShelfNamesWothShelfContours()
    {
        for (var i = 0; i < Zones.Count; i++)
        {
            Zones[i].Contour.Name = Shelves[i].Name;
        }
    }
}
