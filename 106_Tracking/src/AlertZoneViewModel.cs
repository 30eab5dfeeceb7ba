/*
 * Edit-time model of one tracking alert zone, built from a TrackingAlertZone and turned back into
 * one by ToAlertZone. Checkbox-style flags for people, vehicles, animals and vehicle subcategories
 * are kept apart from the stored bit flags until CommitSelections folds them back in. Setters run
 * validation as values change: detection choices against advanced tracking, vehicle subcategories,
 * the polygon shape and the dwell time. The validators mark the affected properties valid or
 * invalid through the base view model. Constructor order matters because several setters read
 * properties assigned earlier.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Analysis.VideoAnalysts;
using CommonTools.Algorithms.Tracking;
using Tracking.Common;
using GUISDK;
using FaceVACSPlugin.GUI;
using GUISDK.Helpers;
using GUISDK.Themes;
using Point = System.Windows.Point;

// ReSharper disable once InconsistentNaming
internal class AlertZoneViewModel : BaseViewModel
{
    #region Private fields

    /// <summary>
    /// Upper bound for the dwell time, in seconds: 300.
    /// </summary>
    private const int MaxTimeSeconds = 5 * 60;
    /// <summary>
    /// Zone identity, carried unchanged from the source zone into ToAlertZone.
    /// </summary>
    private readonly System.Guid _zondeId;

    /// <summary>
    /// Each vehicle subclass flag is paired with its localized title. UpdateDetectionSubClasses
    /// maps checkbox items back to flags by matching these titles.
    /// </summary>
    private readonly Dictionary<DetectionSubClasses, string> _vehicleCategories =
        new Dictionary<DetectionSubClasses, string>
        {
            { DetectionSubClasses.Car, Localization.Strings.Plugins.Tracking.Cars },
            { DetectionSubClasses.Bus, Localization.Strings.Plugins.Tracking.Buses },
            { DetectionSubClasses.Truck, Localization.Strings.Plugins.Tracking.Trucks },
            { DetectionSubClasses.Bike, Localization.Strings.Plugins.Tracking.Bikes }
        };

    #endregion Private fields

    #region Constructor

    public AlertZoneViewModel(TrackingAlertZone zone, bool useAdvancedTracking)
    {
        _zondeId = zone.ZoneId;
        Name = zone.Name;
        // AlertType must be set before Points and Time: ValidatePoints reads it, and the Time
        // setter ignores values unless the type is LongTimeZoneMoving.
        AlertType = zone.Type;
        Points = zone.Points;
        Direction = zone.Direction;
        Time = zone.Time;
        ObjectClasses = zone.DetectionClasses;
        // Set before the Detect* flags so their setters validate against the real tracking mode.
        UseAdvancedTracking = useAdvancedTracking;
        DetectionSubClasses = zone.DetectionSubClasses;
        DetectPeople = ObjectClasses.HasFlag(DetectionClasses.Person);
        DetectVehicles = ObjectClasses.HasFlag(DetectionClasses.Car);
        DetectAnimals = ObjectClasses.HasFlag(DetectionClasses.Animal);

        VehicleCategories = new ComboWithCheckBoxesItems<ComboWithCheckBoxesItem>();
        foreach(var vehicle in _vehicleCategories)
        {
            var item = new ComboWithCheckBoxesItem(vehicle.Value);
            // A checkbox starts checked when its subclass flag is already set on the zone.
            item.IsSelected = DetectionSubClasses.HasFlag(vehicle.Key);
            item.StateChanged += OnVehicleCategoriesChanged;
            VehicleCategories.Add(item);
        }

        ValidateVehicleCategories();
    }

    #endregion Constructor

    #region Public methods

    /// <summary>
    /// Builds the zone from current values; a null Time is stored as 0. Checkbox edits only appear
    /// here after CommitSelections has run.
    /// </summary>
    public TrackingAlertZone ToAlertZone()
    {
        var time = Time ?? 0;
        return new TrackingAlertZone(_zondeId, Name, AlertType, Points, Direction, time, ObjectClasses, DetectionSubClasses);
    }

    #endregion Public methods

    #region Public properties

    /// <summary>
    /// Zone's name
    /// </summary>
    public string Name
    {
        get { return NotifyPropertyGet(() => Name); }
        set { NotifyPropertySet(() => Name, value); }
    }

    /// <summary>
    /// Zone type. See the definition of AlertZoneType fro more details.
    /// </summary>
    public AlertZoneType AlertType
    {
        get { return NotifyPropertyGet(() => AlertType); }
        set
        {
            NotifyPropertySet(() => AlertType, value);
            // Area-based types set IsZoneAlert; LineIntersection clears it.
            var isZoneAlert = value == AlertZoneType.MovingInZone || value == AlertZoneType.LongTimeZoneMoving;
            IsZoneAlert = isZoneAlert;
        }
    }

    /// <summary>
    /// Object classes that alert zone will check
    /// </summary>
    public DetectionClasses ObjectClasses
    {
        get { return NotifyPropertyGet(() => ObjectClasses); }
        set
        {
            NotifyPropertySet(() => ObjectClasses, value);
        }
    }

    /// <summary>
    /// Vehicle detection also decides whether the subcategory selection is checked at all, so it
    /// revalidates both.
    /// </summary>
    public bool DetectVehicles
    {
        get { return NotifyPropertyGet(() => DetectVehicles); }
        set
        {
            NotifyPropertySet(() => DetectVehicles, value);
            ValidateVehicleCategories();
            ValidateRequirements();
        }
    }

    public bool DetectPeople
    {
        get { return NotifyPropertyGet(() => DetectPeople); }
        set
        {
            NotifyPropertySet(() => DetectPeople, value);
            ValidateRequirements();
        }
    }

    public bool DetectAnimals
    {
        get { return NotifyPropertyGet(() => DetectAnimals); }
        set
        {
            NotifyPropertySet(() => DetectAnimals, value);
            ValidateRequirements();
        }
    }

    /// <summary>
    /// Zone shape
    /// </summary>
    public List<Point> Points
    {
        get { return NotifyPropertyGet(() => Points); }
        set
        {
            NotifyPropertySet(() => Points, value);
            ValidatePoints();
        }
    }

    /// <summary>
    /// Minimum object size to track
    /// </summary>
    public RectangleF MinSize
    {
        get { return NotifyPropertyGet(() => MinSize); }
        set
        {
            // Copies the size into the width and height fields, each of which raises a change
            // notification for MinSize.
            NotifyPropertySet(() => MinSize, value);
            MinObjWidth = value.Width;
            MinObjHeight = value.Height;
        }
    }

    /// <summary>
    /// Maximum object size to track
    /// </summary>
    public RectangleF MaxSize
    {
        get { return NotifyPropertyGet(() => MaxSize); }
        set
        {
            NotifyPropertySet(() => MaxSize, value);
            MaxObjWidth = value.Width;
            MaxObjHeight = value.Height;
        }
    }

    public AlertZoneDirection Direction
    {
        get { return NotifyPropertyGet(() => Direction); }
        set
        {
            NotifyPropertySet(() => Direction, value);
        }
    }

    public int? Time
    {
        get { return NotifyPropertyGet(() => Time); }
        set
        {
            // For any other type the assignment is dropped, so Time keeps its previous value.
            if (AlertType != AlertZoneType.LongTimeZoneMoving)
                return;

            NotifyPropertySet(() => Time, value);
            if (AlertType == AlertZoneType.LongTimeZoneMoving)
            {
                // Null, zero or negative values and values above 300 are all flagged. For example,
                // 300 passes, while 301 and 0 set TimeExceeded.
                TimeExceeded = !Time.HasValue || Time.Value <= 0 || Time.Value > MaxTimeSeconds;
            }
        }
    }

    public bool UseAdvancedTracking
    {
        get { return NotifyPropertyGet(() => UseAdvancedTracking); }
        set
        {
            NotifyPropertySet(() => UseAdvancedTracking, value);
            ValidateRequirements();
        }
    }

    /// <summary>
    /// Minimum object size width to track
    /// </summary>
    public double MinObjWidth
    {
        get { return NotifyPropertyGet(() => MinObjWidth); }
        set
        {
            NotifyPropertySet(() => MinObjWidth, value);
            // Only raises the notification; the stored MinSize rectangle is not rewritten from
            // this width.
            OnPropertyChanged(nameof(MinSize));
        }
    }

    /// <summary>
    /// Minimum object height width to track
    /// </summary>
    public double MinObjHeight
    {
        get { return NotifyPropertyGet(() => MinObjHeight); }
        set
        {
            NotifyPropertySet(() => MinObjHeight, value);
            OnPropertyChanged(nameof(MinSize));
        }
    }

    /// <summary>
    /// Maximum object width width to track
    /// </summary>
    public double MaxObjWidth
    {
        get { return NotifyPropertyGet(() => MaxObjWidth); }
        set
        {
            NotifyPropertySet(() => MaxObjWidth, value);
            OnPropertyChanged(nameof(MaxSize));
        }
    }

    /// <summary>
    /// Maximum object height to track
    /// </summary>
    public double MaxObjHeight
    {
        get { return NotifyPropertyGet(() => MaxObjHeight); }
        set
        {
            NotifyPropertySet(() => MaxObjHeight, value);
            OnPropertyChanged(nameof(MaxSize));
        }
    }

    public bool TimeExceeded
    {
        get { return NotifyPropertyGet(() => TimeExceeded); }
        set
        {
            NotifyPropertySet(() => TimeExceeded, value);
            // Attaches the error state to Time, the property the user edits, rather than to this
            // flag.
            if (TimeExceeded)
                MarkPropertyInvalid(() => Time);
            else
                MarkPropertyValid(() => Time);
        }
    }

    public bool IsZoneAlert
    {
        get { return NotifyPropertyGet(() => IsZoneAlert); }
        set
        {
            NotifyPropertySet(() => IsZoneAlert, value);
        }
    }

    /// <summary>
    /// Detection vehicle sub classes (car, bus, truck, bike)
    /// </summary>
    public DetectionSubClasses DetectionSubClasses
    {
        get { return NotifyPropertyGet(() => DetectionSubClasses); }
        set { NotifyPropertySet(() => DetectionSubClasses, value); }
    }

    /// <summary>
    /// Vehicle categories.
    /// </summary>
    public ComboWithCheckBoxesItems<ComboWithCheckBoxesItem> VehicleCategories
    {
        get { return NotifyPropertyGet(() => VehicleCategories); }
        set { NotifyPropertySet(() => VehicleCategories, value); }
    }

    #endregion Public properties

    #region Private methods

    /// <summary>
    /// Pushes the checkbox state into ObjectClasses and DetectionSubClasses; until then those flags
    /// keep the values loaded from the zone.
    /// </summary>
    public void CommitSelections()
    {
        UpdateObjectClasses();
        UpdateDetectionSubClasses();
    }

    /// <summary>
    /// Each class bit is set or cleared independently, so bits for classes without a checkbox are
    /// left unchanged.
    /// </summary>
    private void UpdateObjectClasses()
    {
        if (DetectAnimals)
            ObjectClasses |= DetectionClasses.Animal;
        else
            ObjectClasses &= ~DetectionClasses.Animal;

        if (DetectVehicles)
            ObjectClasses |= DetectionClasses.Car;
        else
            ObjectClasses &= ~DetectionClasses.Car;

        if (DetectPeople)
            ObjectClasses |= DetectionClasses.Person;
        else
            ObjectClasses &= ~DetectionClasses.Person;
    }

    private void UpdateDetectionSubClasses()
    {
        foreach (var category in VehicleCategories)
        {
            // If no title matches, the default pair has the zero flag, and both the OR and the
            // AND-NOT below leave the flags unchanged.
            var match = _vehicleCategories.FirstOrDefault(vehicle => Equals(vehicle.Value, category.Title));
            if (category.IsSelected)
                DetectionSubClasses |= match.Key;
            else
                DetectionSubClasses &= ~match.Key;
        }
    }

    /// <summary>
    /// Runs on each checkbox toggle, so the error appears or clears immediately rather than at
    /// commit.
    /// </summary>
    private void OnVehicleCategoriesChanged(ComboWithCheckBoxesItem category)
    {
        ValidateVehicleCategories();
    }

    private void ValidateRequirements()
    {
        // True when at least one of the three classes is checked.
        var detectSmth = !(DetectAnimals == false && DetectPeople == false && DetectVehicles == false);
        // Without advanced tracking an empty selection is allowed; with it, all three checkboxes
        // are flagged together so the error shows on each.
        if (!UseAdvancedTracking || detectSmth)
        {
            MarkPropertyValid(() => DetectAnimals);
            MarkPropertyValid(() => DetectPeople);
            MarkPropertyValid(() => DetectVehicles);
            return;
        }

        MarkPropertyInvalid(() => DetectAnimals);
        MarkPropertyInvalid(() => DetectPeople);
        MarkPropertyInvalid(() => DetectVehicles);
    }

    private void ValidateVehicleCategories()
    {
        // Subcategories only matter when advanced tracking is on and vehicles are selected;
        // otherwise any earlier error is cleared.
        if(!UseAdvancedTracking || DetectVehicles == false)
        {
            MarkPropertyValid(() => VehicleCategories);
            return;
        }

        // The null-conditional treats a missing list as nothing selected.
        var atLeastOneSelected = VehicleCategories?.Any(vehicleCategory => vehicleCategory.IsSelected) == true;
        if (atLeastOneSelected)
            MarkPropertyValid(() => VehicleCategories);
        else
            MarkPropertyInvalid(() => VehicleCategories, Localization.Strings.Plugins.Tracking.VehiclesHint);
    }

    private void ValidatePoints()
    {
        // A line needs no polygon check.
        if (AlertType == AlertZoneType.LineIntersection)
        {
            MarkPropertyValid(() => Points);
            return;
        }

        // Any area zone needs at least three vertices to enclose a region.
        if (Points == null || Points.Count < 3)
        {
            MarkPropertyInvalid(() => Points, Localization.Strings.Plugins.HardHatDetection.InvalidZoneBoundariesHint);
            return;
        }

        // Edge i runs from vertex i to vertex i+1. It is tested against every later edge,
        // including the closing edge from the last vertex back to vertex 0. For a square A, B, C,
        // D, edge AB is tested against BC, CD and DA.
        for (int i = 0; i < Points.Count - 1; i++)
        {
            Point currentFirstPointP1;
            Point currentFirstPointP2;
            currentFirstPointP1 = Points[i];
            currentFirstPointP2 = Points[i + 1];
            for (int j = i + 1; j < Points.Count; j++)
            {
                Point currentSecondPointP1;
                Point currentSecondPointP2;
                if (j == Points.Count - 1)
                {
                    currentSecondPointP1 = Points[Points.Count - 1];
                    currentSecondPointP2 = Points[0];
                }
                else
                {
                    currentSecondPointP1 = Points[j];
                    currentSecondPointP2 = Points[j + 1];
                }

                // A nonzero result from the intersection helper rejects the polygon at the first
                // hit.
                if (0 != GeometryHelper.CheckSegmentIntersection(currentFirstPointP1,
                    currentFirstPointP2,
                    currentSecondPointP1,
                    currentSecondPointP2))
                {
                    MarkPropertyInvalid(() => Points, Localization.Strings.Plugins.HardHatDetection.InvalidZoneBoundariesHint);
                    return;
                }
            }
        }

        MarkPropertyValid(() => Points);
    }
    #endregion Private methods
}
