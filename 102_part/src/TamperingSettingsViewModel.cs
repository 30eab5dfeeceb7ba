/*
 * View model for the tampering settings dialog. The enabled detectors live in one flags value,
 * State. Each IsX boolean reads or changes a single bit of State. Sensitivities and the zone are
 * stored through BaseViewModel's notify helpers rather than in fields. ToSettings packs everything
 * back into a new TamperingSettings, which SetSettings returns only after OK.
 */
using System;
using System.Collections.ObjectModel;
using Tampering.Common;
using GUISDK;
using GUISDK.Helpers;

sealed class TamperingSettingsViewModel : BaseViewModel
{
    /// <summary>
    /// Bit set of enabled TamperingType detectors; the four IsX properties are views onto it.
    /// </summary>
    private TamperingType state;
    private readonly ObservableCollection<Object> sensitivityValues;
    // ReSharper disable once SuggestBaseTypeForParameter
    public TamperingSettingsViewModel(TamperingSettings tamperingSettings)
    {
        // State is assigned first because the IsX getters read it.
        this.State = tamperingSettings.EnabledDetectors;

        this.DefocusingSensitivity = tamperingSettings.DefocusingSensitivity;
        this.MovedCameraSensitivity = tamperingSettings.MovedCameraSensitivity;
        this.LighteringSensitivity = tamperingSettings.LighteringSensitivity;
        this.CoveredCameraSensitivity = tamperingSettings.CoveredCameraSensitivity;
        // The list holds every TamperingSensitivity value, boxed, in Enum.GetValues order, which
        // sorts by underlying value.
        this.sensitivityValues = CreateEnumValues(typeof(TamperingSensitivity));

        // May be null; the settings window then substitutes a default zone.
        this.DetectionZone = tamperingSettings.Zone;
    }

    /// <summary>
    /// Состояние типов детекций тамперинга.
    /// </summary>
    public TamperingType State
    {
        get => state;
        // The setter raises no change notification; the IsX setters notify for their own property
        // instead.
        private set => state = value;
    }

    /// <summary>
    /// Дефокусировка.
    /// </summary>
    public Boolean IsDefocusing
    {
        // Masks one bit. For example, with State = Defocusing | Lightering, this is true and
        // IsMovedCamera is false.
        get => (State & TamperingType.Defocusing) == TamperingType.Defocusing;
        set
        {
            if (value)
            {
                // OR sets the bit and leaves the other detectors unchanged.
                State |= TamperingType.Defocusing;
            }
            else
            {
                // XOR flips the bit, so this clears Defocusing only while it is currently set.
                State ^= TamperingType.Defocusing;
            }

            this.NotifyPropertySet(() => IsDefocusing, value);
        }
    }

    /// <summary>
    /// Чувсвительность детекции дефокусировки.
    /// </summary>
    public TamperingSensitivity DefocusingSensitivity
    {
        // The value is kept by BaseViewModel's NotifyPropertyGet/NotifyPropertySet pair, keyed by
        // this property.
        get => this.NotifyPropertyGet(() => this.DefocusingSensitivity);
        set => this.NotifyPropertySet(() => this.DefocusingSensitivity, value);
    }

    /// <summary>
    /// Движение камеры.
    /// </summary>
    public Boolean IsMovedCamera
    {
        get => (State & TamperingType.MovedCamera) == TamperingType.MovedCamera;
        set
        {
            if (value)
            {
                State |= TamperingType.MovedCamera;
            }
            else
            {
                // As with Defocusing, XOR removes MovedCamera only while the bit is set.
                State ^= TamperingType.MovedCamera;
            }

            this.NotifyPropertySet(() => IsMovedCamera, value);
        }
    }

    /// <summary>
    /// Чувствительность детекции смещения.
    /// </summary>
    public TamperingSensitivity MovedCameraSensitivity
    {
        get => this.NotifyPropertyGet(() => this.MovedCameraSensitivity);
        set => this.NotifyPropertySet(() => this.MovedCameraSensitivity, value);
    }

    /// <summary>
    /// Посветление изображения.
    /// </summary>
    public Boolean IsLightering
    {
        get => (State & TamperingType.Lightering) == TamperingType.Lightering;
        set
        {
            if (value)
            {
                State |= TamperingType.Lightering;
            }
            else
            {
                // XOR removes Lightering only while the bit is set.
                State ^= TamperingType.Lightering;
            }

            this.NotifyPropertySet(() => IsLightering, value);
        }
    }

    /// <summary>
    /// Чувствительность детекции засветки.
    /// </summary>
    public TamperingSensitivity LighteringSensitivity
    {
        get => this.NotifyPropertyGet(() => this.LighteringSensitivity);
        set => this.NotifyPropertySet(() => this.LighteringSensitivity, value);
    }


    /// <summary>
    /// Закрытие камеры.
    /// </summary>
    public Boolean IsCoveredCamera
    {
        get => (State & TamperingType.CoveredCamera) == TamperingType.CoveredCamera;
        set
        {
            if (value)
            {
                State |= TamperingType.CoveredCamera;
            }
            else
            {
                // XOR removes CoveredCamera only while the bit is set.
                State ^= TamperingType.CoveredCamera;
            }

            this.NotifyPropertySet(() => IsCoveredCamera, value);
        }
    }

    /// <summary>
    /// Чувствительность детекции закрытия.
    /// </summary>
    public TamperingSensitivity CoveredCameraSensitivity
    {
        get => this.NotifyPropertyGet(() => this.CoveredCameraSensitivity);
        set => this.NotifyPropertySet(() => this.CoveredCameraSensitivity, value);
    }

    /// <summary>
    /// Варианты чувствительности детекций тамперинга.
    /// </summary>
    public ObservableCollection<Object> Sensitivity
    {
        // Returns the same collection built in the constructor, so the choices never change.
        get { return sensitivityValues; }
    }

    /// <summary>
    /// Зона детекции тамперинга.
    /// </summary>
    public ZoneBase DetectionZone
    {
        get => this.NotifyPropertyGet(() => this.DetectionZone);
        set => this.NotifyPropertySet(() => this.DetectionZone, value);
    }

    /// <summary>
    /// Builds a new object each call. The sensitivities go in the order Defocusing, Lightering,
    /// CoveredCamera, MovedCamera, which differs from the order the constructor reads them; this
    /// order must match TamperingSettings' constructor parameters.
    /// </summary>
    public TamperingSettings ToSettings()
    {
        return new TamperingSettings(
            State,
            DefocusingSensitivity,
            LighteringSensitivity,
            CoveredCameraSensitivity,
            MovedCameraSensitivity,
            DetectionZone);
    }

    private static ObservableCollection<Object> CreateEnumValues(Type type)
    {
        var observableCollection = new ObservableCollection<Object>();
        Array values = Enum.GetValues(type);
        // Each enum value is boxed to Object as it is added.
        foreach (var value in values)
        {
            observableCollection.Add(value);
        }

        return observableCollection;
    }
}
