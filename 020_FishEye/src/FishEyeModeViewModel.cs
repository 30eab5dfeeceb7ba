/*
 * Backs a mode selector for a fish-eye view. From the settings it receives, it enables the modes
 * the camera mount allows, ticks the saved mode and copies the joystick visibility. Each Selected
 * setter stores its flag, re-derives the mode through GetSelectedMode and raises ModechangedNew
 * with it, so a listener hears the current mode after any flag changes, including a flag turned
 * off. The Available flags are written only during construction and must be set before
 * SetModeSelected reads them.
 */
using Basic.Utils.Events;
using System;
using FishEye;
using GUISDK.Helpers;

internal sealed class FishEyeModeViewModel : GUISDK.Helpers.BaseViewModel
{

    #region Fields

    private readonly FishEyeVisualisatorSettings _mainSettings;

    #endregion

    #region Constructor
    /// <summary>
    /// SetAvailableModes runs first because SetModeSelected falls back to no warping when the saved
    /// mode is unavailable for the mount. ModechangedNew cannot have subscribers yet, so the
    /// initial selection raises nothing.
    /// </summary>
    public FishEyeModeViewModel(FishEyeVisualisatorSettings mainSettings)
    {
        _mainSettings = mainSettings;

        SetAvailableModes(_mainSettings.PtzSettings.CameraPosition);
        SetModeSelected(_mainSettings.Mode);

        IsVisible = _mainSettings.IsJoysticsVisible;
    }
    #endregion

    #region public Fields
    /// <summary>
    /// The argument carries the mode computed by GetSelectedMode after the changed flag was stored.
    /// </summary>
    public event EventHandler<EventArg<FishEyeVisMode>> ModechangedNew;

    #endregion

    #region properties

    public bool IsPtzAvailable
    {
        get { return NotifyPropertyGet(() => IsPtzAvailable); }
        set { NotifyPropertySet(() => IsPtzAvailable, value); }
    }

    public bool IsPtzSelected
    {
        get { return NotifyPropertyGet(() => IsPtzSelected); }
        set
        {
            NotifyPropertySet(() => IsPtzSelected, value);
            OnModeChanged();
        }
    }

    public bool IsPtzAnd360Available
    {
        get { return NotifyPropertyGet(() => IsPtzAnd360Available); }
        set { NotifyPropertySet(() => IsPtzAnd360Available, value); }
    }

    public bool IsPtzAnd360Selected
    {
        get { return NotifyPropertyGet(() => IsPtzAnd360Selected); }
        set
        {
            NotifyPropertySet(() => IsPtzAnd360Selected, value);
            OnModeChanged();
        }
    }

    public bool Is180X2Available
    {
        get { return NotifyPropertyGet(() => Is180X2Available); }
        set { NotifyPropertySet(() => Is180X2Available, value); }
    }

    public bool Is180X2Selected
    {
        get { return NotifyPropertyGet(() => Is180X2Selected); }
        set
        {
            NotifyPropertySet(() => Is180X2Selected, value);
            OnModeChanged();
        }
    }

    public bool Is90X4Available
    {
        get { return NotifyPropertyGet(() => Is90X4Available); }
        set { NotifyPropertySet(() => Is90X4Available, value); }
    }

    public bool Is90X4Selected
    {
        get { return NotifyPropertyGet(() => Is90X4Selected); }
        set
        {
            NotifyPropertySet(() => Is90X4Selected, value);
            OnModeChanged();
        }
    }

    public bool Is180X1Available
    {
        get { return NotifyPropertyGet(() => Is180X1Available); }
        set { NotifyPropertySet(() => Is180X1Available, value); }
    }

    public bool Is180X1Selected
    {
        get { return NotifyPropertyGet(() => Is180X1Selected); }
        set
        {
            NotifyPropertySet(() => Is180X1Selected, value);
            OnModeChanged();
        }
    }

    public bool IsNoWarpSelected
    {
        get { return NotifyPropertyGet(() => IsNoWarpSelected); }
        set
        {
            NotifyPropertySet(() => IsNoWarpSelected, value);
            OnModeChanged();
        }
    }

    public bool IsVisible
    {
        get { return NotifyPropertyGet(() => IsVisible); }
        set { NotifyPropertySet(() => IsVisible, value); }
    }
    
    #endregion

    #region public methods

    /// <summary>
    /// Flags are tested in a fixed priority, PTZ first and no warping last, so if several are true
    /// the earliest wins; with none true the result is Original. The PTZ flag maps to WallPtz only
    /// for a wall camera and to VirtualPtz for any other position.
    /// </summary>
    public FishEyeVisMode GetSelectedMode()
    {
        var tmpMode = FishEyeVisMode.Original;

        if (IsPtzSelected)
            tmpMode = _mainSettings.PtzSettings.CameraPosition == FishEyeCameraPosition.Wall
                ? FishEyeVisMode.WallPtz
                : FishEyeVisMode.VirtualPtz;
        else if (IsPtzAnd360Selected)
            tmpMode = FishEyeVisMode.CircularPanorama;
        else if (Is180X2Selected)
            tmpMode = FishEyeVisMode.DoublePanorama;
        else if (Is90X4Selected)
            tmpMode = FishEyeVisMode.QuadView;
        else if (Is180X1Selected)
            tmpMode = FishEyeVisMode.WallPanorama;
        else if (IsNoWarpSelected)
            tmpMode = FishEyeVisMode.Original;
        return tmpMode;
    }

    #endregion

    #region private methods

    /// <summary>
    /// Sets one Selected flag for the saved mode. Both PTZ modes select PTZ without an availability
    /// check; every other mode is selected only if available, so a DoublePanorama saved for a wall
    /// camera ends with IsNoWarpSelected.
    /// </summary>
    private void SetModeSelected(FishEyeVisMode mode)
    {
        if (mode == FishEyeVisMode.DoublePanorama && Is180X2Available)
        {
            Is180X2Selected = true;
            return;
        }
        if (mode == FishEyeVisMode.WallPtz || mode == FishEyeVisMode.VirtualPtz)
        {
            IsPtzSelected = true;
            return;
        }
        if (mode == FishEyeVisMode.QuadView && Is90X4Available)
        {
            Is90X4Selected = true;
            return;
        }
        if (mode == FishEyeVisMode.CircularPanorama && IsPtzAnd360Available)
        {
            IsPtzAnd360Selected = true;
            return;
        }
        if (mode == FishEyeVisMode.WallPanorama && Is180X1Available)
        {
            Is180X1Selected = true;
            return;
        }
        IsNoWarpSelected = true;
    }

    private void OnModeChanged()
    {
        var tmpMode = GetSelectedMode();
        ModechangedNew?.Invoke(this, new EventArg<FishEyeVisMode>(tmpMode));
    }

    /// <summary>
    /// Ceiling and floor mounts get every mode except the single 180 view; a wall mount gets only
    /// PTZ and the single 180 view. Any other position throws, which aborts the constructor.
    /// </summary>
    private void SetAvailableModes(FishEyeCameraPosition cameraPosition)
    {
        switch (cameraPosition)
        {
            case FishEyeCameraPosition.Ceiling:
            case FishEyeCameraPosition.Floor:
                IsPtzAvailable = true;
                IsPtzAnd360Available = true;
                Is180X2Available = true;
                Is90X4Available = true;
                Is180X1Available = false;
                break;
            case FishEyeCameraPosition.Wall:
                IsPtzAvailable = true;
                IsPtzAnd360Available = false;
                Is180X2Available = false;
                Is90X4Available = false;
                Is180X1Available = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(cameraPosition), cameraPosition, null);
        }
    }
    #endregion
}
