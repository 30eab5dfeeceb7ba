/*
 * Builds the plugin's menu, which holds a submenu of four mode items and, beside it, a separate
 * joystick-visibility toggle, and reports user choices through two events. A click on a mode item
 * that leaves it checked selects that mode and shows joysticks. A click that leaves it unchecked
 * falls back to Original and hides them. SetVisMode then re-evaluates every mode item, so exactly
 * one of the four stays checked. CreateMenu must run before any other member, because it creates
 * the items the rest of the class uses.
 */
#pragma warning disable 1591
using System;
using System.Windows;
using Gardalor.GUI;
using Localization;
using FishEye;

sealed class FishEyeMenu
{
    MenuAction originalItem;
    MenuAction panoramaItem;
    MenuAction virtualPtzItem;
    MenuAction quadViewItem;
    MenuAction joysticksItem;

    public event EventHandler<Gardalor.EventArg<bool>> JoysticksVisibleChanged;
    public event EventHandler<Gardalor.EventArg<FishEyeVisMode>> ModeChanged;

    public MenuAction CreateMenu(FishEyeVisualisatorSettings settings)
    {
        MenuAction ma1 = new MenuAction(MenuActionPriority.Normal, int.MaxValue - 1, null)
        {
            Header = Strings.Plugins.FishEye.MenuItem,
            IsPlugin = true,
            IsPluginArchiveAvailable = true
        };

        MenuAction ma2 = new MenuAction(null)
        {
            Header = Strings.Plugins.FishEye.FishEyeMenuItem
        };

        // Each mode item starts checked only when it matches the mode in the settings, so the menu
        // opens in step with the saved state.
        originalItem = new MenuAction(null)
        {
            IsCheckable = true,
            Header = Strings.Plugins.FishEye.FishEyeOriginalMenuItem,
            IsChecked = settings.Mode == FishEyeVisMode.Original,
            Command = new RelayCommand(OnOriginalClick)
        };

        ma2.Items.Add(originalItem);

        panoramaItem = new MenuAction(null)
        {
            IsCheckable = true,
            Header = Strings.Plugins.FishEye.FishEyePanoramaMenuItem,
            IsChecked = settings.Mode == FishEyeVisMode.DoublePanorama,
            Command = new RelayCommand(OnPanoramaClick)
        };

        ma2.Items.Add(panoramaItem);

        virtualPtzItem = new MenuAction(null)
        {
            IsCheckable = true,
            Header = Strings.Plugins.FishEye.FishEyeVirtPtzMenuItem,
            IsChecked = settings.Mode == FishEyeVisMode.VirtualPtz,
            Command = new RelayCommand(OnVirtualPtzClick)
        };

        ma2.Items.Add(virtualPtzItem);

        quadViewItem = new MenuAction(null)
        {
            IsCheckable = true,
            Header = Strings.Plugins.FishEye.FishEyeQuadviewMenuItem,
            IsChecked = settings.Mode == FishEyeVisMode.QuadView,
            Command = new RelayCommand(OnQuadViewClick)
        };

        ma2.Items.Add(quadViewItem);

        // The toggle is added beside the submenu, not inside it, and starts from the settings
        // flag; it stays visible even in Original until UpdateMenuChecks first runs.
        joysticksItem = new MenuAction(null)
        {
            IsPlugin = true,
            IsCheckable = true,
            Header = Strings.Plugins.FishEye.FishEyeJoystickVisMenuItem,
            IsChecked = settings.IsJoysticsVisible,
            Command = new RelayCommand(OnJoysticksClick)
        };

        ma1.Items.Add(ma2);
        ma1.Items.Add(joysticksItem);
        return ma1;
    }

    /// <summary>
    /// Write-only; it changes the check mark alone and raises no event, whereas SetJoysticksVisible
    /// also notifies listeners.
    /// </summary>
    public bool JoysticksVisible
    {
        set
        {
            joysticksItem.IsChecked = value;
        }
    }

    /// <summary>
    /// Raises no events. Example: VirtualPtz checks only virtualPtzItem and shows the joystick
    /// item, while Original checks only originalItem and collapses it.
    /// </summary>
    public void UpdateMenuChecks(FishEyeVisMode mode)
    {
        originalItem.IsChecked = mode == FishEyeVisMode.Original;
        panoramaItem.IsChecked = mode == FishEyeVisMode.DoublePanorama;
        virtualPtzItem.IsChecked = mode == FishEyeVisMode.VirtualPtz;
        quadViewItem.IsChecked = mode == FishEyeVisMode.QuadView;
        joysticksItem.Visibility = mode == FishEyeVisMode.Original ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Original cannot be turned off by clicking it again: if the click leaves it unchecked, the
    /// check is put back and no event fires.
    /// </summary>
    void OnOriginalClick(object parameter)
    {
        if (originalItem.IsChecked)
        {
            // Joysticks are hidden before the mode event is raised, so listeners receive the
            // visibility change first.
            SetJoysticksVisible(false);
            SetVisMode(FishEyeVisMode.Original);
        }
        else
        {
            originalItem.IsChecked = true;
        }
    }
    /// <summary>
    /// Clicking an already selected mode returns to Original with joysticks hidden; in both
    /// branches JoysticksVisibleChanged is raised before ModeChanged.
    /// </summary>
    void OnPanoramaClick(object parameter)
    {
        FishEyeVisMode mode;
        if (panoramaItem.IsChecked)
        {
            SetJoysticksVisible(true);
            mode = FishEyeVisMode.DoublePanorama;
        }
        else
        {
            SetJoysticksVisible(false);
            mode = FishEyeVisMode.Original;
        }
        SetVisMode(mode);
    }
    void OnVirtualPtzClick(object parameter)
    {
        FishEyeVisMode mode;
        if (virtualPtzItem.IsChecked)
        {
            SetJoysticksVisible(true);
            mode = FishEyeVisMode.VirtualPtz;
        }
        else
        {
            SetJoysticksVisible(false);
            mode = FishEyeVisMode.Original;
        }
        SetVisMode(mode);
    }
    void OnQuadViewClick(object parameter)
    {
        FishEyeVisMode mode;
        if (quadViewItem.IsChecked)
        {
            SetJoysticksVisible(true);
            mode = FishEyeVisMode.QuadView;
        }
        else
        {
            SetJoysticksVisible(false);
            mode = FishEyeVisMode.Original;
        }
        SetVisMode(mode);
    }
    /// <summary>
    /// Forwards the toggle's current check state and raises JoysticksVisibleChanged with it.
    /// </summary>
    void OnJoysticksClick(object parameter)
    {
        SetJoysticksVisible(joysticksItem.IsChecked);
    }

    /// <summary>
    /// Public, so callers can switch modes directly; the checks are updated before notifying, so
    /// handlers see a consistent menu.
    /// </summary>
    public void SetVisMode(FishEyeVisMode mode)
    {
        UpdateMenuChecks(mode);

        // Copying the delegate to a local keeps a subscriber that detaches between the null check
        // and the call from causing a null invocation.
        var handler = ModeChanged;
        if (handler != null)
            handler(this, new Gardalor.EventArg<FishEyeVisMode>(mode));
    }

    public void SetJoysticksVisible(bool visible)
    {
        JoysticksVisible = visible;

        var handler = JoysticksVisibleChanged;
        if (handler != null)
            handler(this, new Gardalor.EventArg<bool>(visible));
    }
}
