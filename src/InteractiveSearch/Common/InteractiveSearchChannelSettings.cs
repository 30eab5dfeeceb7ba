/*
 * Per-channel search settings: object size and position limits taken from a minimum and a maximum
 * rectangle, a detection zone, an indexing switch and the object classes to detect. Instances are
 * built from explicit values, copied from another instance, or derived from a channel description.
 * GetDetectionAndTrackingOptions turns the indexing switch and the classes into a flag set. Fields
 * marked OptionalField can be missing from serialized data; they then keep their default values.
 */
using System;
using System.Windows;

using Gardalor;
using Gardalor.Analysis.VideoAnalysts;

using CommonTools.DetectionAndTracking;

using GUISDK;

using System.Runtime.Serialization;

using InteractiveSearch.Common.CrossCameraTracking;

namespace InteractiveSearch.Common;

[Serializable]
[GardalorSerializable]
public class InteractiveSearchChannelSettings : IChannelSettings
{
    private readonly float _minObjWidth;
    private readonly float _maxObjWidth;
    private readonly float _minObjHeight;
    private readonly float _maxObjHeight;
    /// <summary>
    /// The position limits are optional and stay 0 when the serialized data lacks them.
    /// </summary>
    [OptionalField]
    private readonly float _minObjX;
    [OptionalField]
    private readonly float _minObjY;
    [OptionalField]
    private readonly float _maxObjX;
    [OptionalField]
    private readonly float _maxObjY;
    private readonly bool _isIndexerEnabled;
    [OptionalField]
    private readonly bool _isMixtureDistributionEnabled;
    /// <summary>
    /// The channel-description constructor returns early for non-SecChannel input, so this zone can
    /// still be null despite the initializer.
    /// </summary>
    private readonly ZoneBase _detectionZone = default!;

    [Obsolete("Теперь эти настройки задаются только для общего аналитика-бэкенда")]
    [OptionalField]
    private readonly bool _useAdvancedDetector;

    [OptionalField]
    private DetectionClasses _objectClasses;

    public float MinObjWidth => _minObjWidth;
    public float MaxObjWidth => _maxObjWidth;
    public float MinObjHeight => _minObjHeight;
    public float MaxObjHeight => _maxObjHeight;
    public float MinObjX => _minObjX;
    public float MinObjY => _minObjY;
    public float MaxObjX => _maxObjX;
    public float MaxObjY => _maxObjY;
    public ZoneBase DetectionZone => _detectionZone;

    public bool IsIndexing => _isIndexerEnabled;
    public DetectionClasses DetectionClasses => _objectClasses;

    public InteractiveSearchChannelSettings(
        Rect minObjRect,
        Rect maxObjRect,
        ZoneBase detectionZone,
        bool isIndexing,
        DetectionClasses detectionClasses)
    {
        // The minimum rectangle's Width, Height, X and Y become the minimum limits, and the
        // maximum rectangle's become the maximum limits. Each double is narrowed to float.
        _minObjWidth = (float)minObjRect.Width;
        _maxObjWidth = (float)maxObjRect.Width;
        _minObjHeight = (float)minObjRect.Height;
        _maxObjHeight = (float)maxObjRect.Height;
        _minObjX = (float)minObjRect.X;
        _maxObjX = (float)maxObjRect.X;
        _minObjY = (float)minObjRect.Y;
        _maxObjY = (float)maxObjRect.Y;
        _detectionZone = detectionZone;
        _isIndexerEnabled = isIndexing;
        _objectClasses = detectionClasses;
    }

    public InteractiveSearchChannelSettings(InteractiveSearchChannelSettings settings)
    {
        _minObjWidth = settings.MinObjWidth;
        _maxObjWidth = settings.MaxObjWidth;
        _minObjHeight = settings.MinObjHeight;
        _maxObjHeight = settings.MaxObjHeight;
        _minObjX = settings.MinObjX;
        _maxObjX = settings.MaxObjX;
        _minObjY = settings.MinObjY;
        _maxObjY = settings.MaxObjY;
        // The copy gets a new ZoneBase built from the source zone's Map instead of the source's
        // zone object. A null zone stays null.
        _detectionZone = settings.DetectionZone != null ? new ZoneBase(settings.DetectionZone.Map) : null!;
        _isIndexerEnabled = settings.IsIndexing;
        _objectClasses = settings.DetectionClasses;
    }

    public InteractiveSearchChannelSettings(IChannelDescription chDesc)
    {
        // Any other description type leaves every field at its default: zero limits, a null zone,
        // indexing off and the zero DetectionClasses value.
        if (chDesc is not Gardalor.Config.SecChannel sec)
        {
            return;
        }

        _minObjWidth = sec.MinIxObjWidth;
        _maxObjWidth = sec.MaxIxObjWidth;
        _minObjHeight = sec.MinIxObjHeight;
        _maxObjHeight = sec.MaxIxObjHeight;
        // Only the minimum position is set here; MaxObjX and MaxObjY stay 0.
        _minObjX = 0.1f;
        _minObjY = 0.1f;
        _detectionZone = new ZoneBase();
        _isIndexerEnabled = false;
        _objectClasses = default;
    }

    public static InteractiveSearchChannelSettings GetDefaultSettings()
    {
        // Rect takes (x, y, width, height). The minimum is a 0.02 by 0.02 box and the maximum is a
        // 0.8 by 0.8 box, both at 0.1, 0.1.
        Rect minObjRect = new(0.1, 0.1, 0.02, 0.02);
        Rect maxObjRect = new(0.1, 0.1, 0.8, 0.8);

        return new InteractiveSearchChannelSettings(
            minObjRect,
            maxObjRect,
            new ZoneBase(),
            false,
            DetectionClasses.Cars);
    }

    /// <summary>
    /// With indexing off the result is only Fast. With indexing on and exactly Cars, it is Cars,
    /// CarsFace, CarsLp and CarsNone. With Humans alone, it is Navo, HumansFace and HumansNone.
    /// With Cars and Humans, it is Navo plus both face and none groups and CarsLp.
    /// </summary>
    public DetectionAndTrackingOptions GetDetectionAndTrackingOptions
    {
        get
        {
            DetectionAndTrackingOptions options = 0;

            if (IsIndexing)
            {
                // This is an equality test, so any class set other than exactly Cars selects Navo.
                options |= DetectionClasses == DetectionClasses.Cars ?
                    DetectionAndTrackingOptions.Cars :
                    DetectionAndTrackingOptions.Navo;

                if (DetectionClasses.HasFlag(DetectionClasses.Cars))
                {
                    options |= DetectionAndTrackingOptions.CarsFace;
                    options |= DetectionAndTrackingOptions.CarsLp;
                    options |= DetectionAndTrackingOptions.CarsNone;
                }

                if (DetectionClasses.HasFlag(DetectionClasses.Humans))
                {
                    options |= DetectionAndTrackingOptions.HumansFace;
                    options |= DetectionAndTrackingOptions.HumansNone;
                }
            }
            else
            {
                options |= DetectionAndTrackingOptions.Fast;
            }

            return options;
        }
    }
}
