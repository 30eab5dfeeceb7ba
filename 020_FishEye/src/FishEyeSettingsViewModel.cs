/*
 * Backs the fish-eye settings editor. The constructor turns the stored settings into a camera
 * position and a border rectangle on a fixed 400×400 canvas. The three radio-button properties and
 * the reset command edit those values. CreateSettings converts them back into normalized settings.
 * ToBorderRect and FromBorderRect are inverses, so a round trip with no edits returns the same
 * center and radius.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Gardalor.GUI;
using FishEye;
using GUISDK.Helpers;
using GUISDK.Controls;

internal sealed class FishEyeSettingsViewModel : BaseViewModel
{
    /// <summary>
    /// Kept so that CreateSettings can carry over every field the editor does not touch.
    /// </summary>
    private readonly FishEyeSettings sourceSettings;
    private readonly ICommand setCircleToDefaultCommand;

    public FishEyeSettingsViewModel(FishEyeSettings settings)
    {
        setCircleToDefaultCommand = new RelayCommand(SetCircleToDefault);
        sourceSettings = settings;
        Positions = GetEnumValues(typeof(FishEyeCameraPosition));
        SelectedPosition = sourceSettings.CameraPosition;
        // This scales by CanvasSize, so CanvasWidth and CanvasHeight must already return their
        // fixed values.
        BorderRect = ToBorderRect(sourceSettings, CanvasSize);
    }

    private void SetCircleToDefault(object parameter)
    {
        FishEyeSettings defaults = FishEyeSettings.DefaultSettings();
        // Only the circle is reset; SelectedPosition and the unused command parameter are left
        // alone.
        BorderRect = ToBorderRect(defaults, CanvasSize);
    }

    public IList Positions
    {
        get { return NotifyPropertyGet(() => Positions); }
        set { NotifyPropertySet(() => Positions, value); }
    }

    public FishEyeCameraPosition SelectedPosition
    {
        get { return NotifyPropertyGet(() => SelectedPosition); }
        set { NotifyPropertySet(() => SelectedPosition, value); }
    }

    public bool PositionCeilingRadioButton
    {
        get { return SelectedPosition == FishEyeCameraPosition.Ceiling; }
        set
        {
            // Clearing a radio button never changes the position; only checking one does, so the
            // three stay mutually exclusive.
            if (!value)
                return;
            SelectedPosition = FishEyeCameraPosition.Ceiling;
        }
    }

    public bool PositionFloorRadioButton
    {
        get { return SelectedPosition == FishEyeCameraPosition.Floor; }
        set
        {
            if (!value)
                return;
            SelectedPosition = FishEyeCameraPosition.Floor;
        }
    }

    public bool PositionWallRadioButton
    {
        get { return SelectedPosition == FishEyeCameraPosition.Wall; }
        set
        {
            if (!value)
                return;
            SelectedPosition = FishEyeCameraPosition.Wall;
        }
    }

    public Rect BorderRect
    {
        get { return NotifyPropertyGet(() => BorderRect); }
        set { NotifyPropertySet(() => BorderRect, value); }
    }

    public double CanvasWidth
    {
        // Width and height must stay equal: ToBorderRect scales the radius separately on each
        // axis, and FromBorderRect throws on a rectangle that is not square.
        get { return 400d; }
    }

    public double CanvasHeight
    {
        get { return 400d; }
    }

    public ICommand SetCircleToDefaultCommand
    {
        get { return setCircleToDefaultCommand; }
    }

    private Size CanvasSize
    {
        get { return new Size(CanvasWidth, CanvasHeight); }
    }

    public FishEyeSettings CreateSettings()
    {
        // The rectangle is normalized back, then the position is applied on top of the result.
        FishEyeSettings settings = FromBorderRect(BorderRect, CanvasSize, sourceSettings);
        settings.CameraPosition = SelectedPosition;
        return settings;
    }

    private static Rect ToBorderRect(FishEyeSettings settings, Size canvasSize)
    {
        // Settings are normalized to the canvas; for example, center (0.5, 0.5) with radius 0.4 on
        // 400×400 gives left and top of 40, and width and height of 320.
        double left = (settings.ViewCenter.X - settings.FishEyeRadius) * canvasSize.Width;
        double top = (settings.ViewCenter.Y - settings.FishEyeRadius) * canvasSize.Height;
        double width = settings.FishEyeRadius * 2d * canvasSize.Width;
        double height = settings.FishEyeRadius * 2d * canvasSize.Height;
        return new Rect(left, top, width, height);
    }

    private static FishEyeSettings FromBorderRect(Rect rect, Size canvasSize, FishEyeSettings baseSettings)
    {
        // A tolerance of 0.0001 absorbs floating-point noise from the drag; a real difference
        // throws instead of producing an elliptical circle.
        if (Math.Abs(rect.Width - rect.Height) > 0.0001)
            throw new ArgumentOutOfRangeException(string.Format("FishEye bounding rect isn't square! h={0} w={1}", rect.Height, rect.Width));

        // Inverse of ToBorderRect: for example, left 40 and width 320 give a center of (40 + 360)
        // / 2 = 200, and 200 / 400 = 0.5, with a radius of 160 / 400 = 0.4.
        double centerX = (rect.Left + rect.Right) / 2d;
        centerX /= canvasSize.Width;
        double centerY = (rect.Top + rect.Bottom) / 2d;
        centerY /= canvasSize.Height;
        double radius = rect.Width / 2d;
        // Only the width is used, which holds because the rectangle was checked to be square and
        // the canvas is square.
        radius /= canvasSize.Width;
        return new FishEyeSettings(baseSettings) { ViewCenter = new Point(centerX, centerY), FishEyeRadius = radius };
    }

    /// <summary>
    /// Boxes each enum value into a List&lt;object&gt; in declaration order, giving an IList that
    /// the position selector can bind to.
    /// </summary>
    private static IList GetEnumValues(Type enumType)
    {
        List<object> result = new List<object>();
        Array values = Enum.GetValues(enumType);
        for (int count = values.Length, i = 0; i < count; i++)
            result.Add(values.GetValue(i));
        return result;
    }
}
