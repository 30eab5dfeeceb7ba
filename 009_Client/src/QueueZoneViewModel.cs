using System;
using QueueCounter.Common;
using GUISDK;
using GUISDK.Helpers;

/// <summary>
/// Represents a view model class for the editing a queue detection zone.
/// </summary>
internal class QueueZoneViewModel : BaseViewModel
{
    /// <summary>
    /// The unique identifier of the zone.
    /// </summary>
    private readonly Guid _id;

    /// <summary>
    /// Represents a queue zone editor.
    /// </summary>
    /// <remarks>
    /// This class is used to edit the properties of a queue zone.
    /// </remarks>
    public QueueZoneViewModel(QueueDetectionZone e)
    {
        // Copies each setting out of the stored zone, so edits here change the view model only
        // until they are written back.
        _id = e.Id;
        Contour = e.Contour;
        SensitivityValue = e.Sensitivity;
        SmoothingModeValue = e.SmoothingMode;
        MaxAllowedCount = e.MaxAllowedCount;
        ShouldAlertOnMaxCount = e.ShouldAlertOnMaxCount;
    }

    /// <summary>
    /// Represents a queue zone editor.
    /// </summary>
    /// <remarks>
    /// This class inherits from BaseViewModel.
    /// </remarks>
    /// <seealso cref="BaseViewModel" />
    /// <param name="id">Queue Zone Id.</param>
    /// <param name="contour">Contour of the Queue Zone.</param>
    /// <param name="smoothingModeValue">Smoothing mode of the Queue Zone's statistics.</param>
    /// <param name="sensitivityValue">Detection sensitivity.</param>
    /// <param name="maxAllowedCount">Maximum allowed queue count.</param>
    /// <param name="shouldAlertOnMaxCount">Alert of the maximum allowed queue count.</param>
    public QueueZoneViewModel(Guid id, ZonePolygon contour, SmoothingMode smoothingModeValue, Sensitivity sensitivityValue, int maxAllowedCount, bool shouldAlertOnMaxCount)
    {
        // The parameter order puts smoothing before sensitivity, unlike the assignments below.
        // Callers must pass the arguments in signature order.
        _id = id;
        Contour = contour;
        SensitivityValue = sensitivityValue;
        SmoothingModeValue = smoothingModeValue;
        // No range check is made here. The digit-only filter in the editor is the only input
        // restriction shown.
        MaxAllowedCount = maxAllowedCount;
        ShouldAlertOnMaxCount = shouldAlertOnMaxCount;
    }

    /// <summary>
    /// Gets the unique identifier of the zone.
    /// </summary>
    /// <value>
    /// The unique identifier of the zone.
    /// </value>
    public Guid Id
    {
        // Read-only for the life of the view model. It is the key that ties this editor back to
        // its detection zone.
        get { return _id; }
    }

    /// <summary>
    /// Gets or sets the contour of the zone.
    /// </summary>
    /// <value>
    /// The contour of the zone.
    /// </value>
    public ZonePolygon Contour
    {
        // Values live in the BaseViewModel store under the property name. Reads and writes must
        // name the same property through the lambda.
        get { return NotifyPropertyGet(() => Contour); }
        set { NotifyPropertySet(() => Contour, value); }
    }

    /// <summary>
    /// Gets or sets the sensitivity value.
    /// The sensitivity value determines the level of detection sensitivity for the queue zone.
    /// </summary>
    /// <value>
    /// The sensitivity value of the queue zone.
    /// </value>
    public Sensitivity SensitivityValue
    {
        get { return NotifyPropertyGet(() => SensitivityValue); }
        set { NotifyPropertySet(() => SensitivityValue, value); }
    }

    /// <summary>
    /// Gets or sets the smoothing mode value.
    /// The smoothing mode value determines the method of smoothing for the queue count.
    /// </summary>
    /// <value>
    /// The smoothing mode value of the queue zone.
    /// </value>
    public SmoothingMode SmoothingModeValue
    {
        // Setting a property through NotifyPropertySet raises change notification for bound
        // controls.
        get { return NotifyPropertyGet(() => SmoothingModeValue); }
        set { NotifyPropertySet(() => SmoothingModeValue, value); }
    }

    /// <summary>
    /// Gets or sets the maximum allowed count of the zone.
    /// The maximum allowed count determines the maximum number of allowed persons in the queue zone.
    /// </summary>
    /// <value>
    /// The maximum allowed count of the zone.
    /// </value>
    public int MaxAllowedCount
    {
        get { return NotifyPropertyGet(() => MaxAllowedCount); }
        set { NotifyPropertySet(() => MaxAllowedCount, value); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to alert on the maximum allowed count of the zone.
    /// </summary>
    /// <value>
    /// <c>true</c> if the system should alert when the maximum allowed count is reached; otherwise, <c>false</c>.
    /// </value>
    public bool ShouldAlertOnMaxCount
    {
        get { return NotifyPropertyGet(() => ShouldAlertOnMaxCount); }
        set { NotifyPropertySet(() => ShouldAlertOnMaxCount, value); }
    }
}
