/*
 * Supplies layout values for the joystick overlay: a margin chosen once in the constructor and a
 * minimum height derived from it. Joystick visibility is a change-notifying property kept by the
 * base view model.
 */
using System.Windows;
using GUISDK.Helpers;
using Localization;
using System.Linq.Expressions;

sealed class JoystickViewModel : BaseViewModel
{
    private readonly double _minimumReasonableHeight;

    public JoystickViewModel(bool useLargeMargin)
    {
        JoystickMargin = useLargeMargin
            ? new Thickness(10, 0, 10, 153)
            : new Thickness(10, 0, 10, 114);
        // Example: a large margin gives 120 + 153 = 273; otherwise 120 + 114 = 234. The value is
        // fixed here, so setting JoystickMargin later leaves it unchanged.
        _minimumReasonableHeight = 120 + JoystickMargin.Bottom;
    }
    
    public bool IsJoysticsVisibile
    {
        get { return NotifyPropertyGet(() => IsJoysticsVisibile); }
        
        // ReSharper disable once UnusedMember.Global
        set { NotifyPropertySet(() => IsJoysticsVisibile, value); }
    }
    
    
    public Thickness JoystickMargin
    {
        get { return NotifyPropertyGet(() => JoystickMargin); }
        set { NotifyPropertySet(() => JoystickMargin, value); }
    }

    public double MinimumReasonableHeight
    {
        get { return _minimumReasonableHeight; }
    }
}
