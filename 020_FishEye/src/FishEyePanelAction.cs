/*
 * Builds a checkable plugin menu entry that shows or hides a mode-selection panel, and hosts that
 * panel as an adorner over the element the menu entry hands over through CreateAdorner. A single
 * view model, made from the settings, holds the panel's visibility and the selected mode and is
 * shared with every panel created. VisibilityChanged is raised from three paths: the menu command,
 * the adorner becoming visible or hidden, and a mode change reported by the view model. Mode
 * changes are also passed on as ModeChanged. Dispose unhooks both handlers and removes the
 * adorners from the last adorned element's layer.
 */
using Basic.Utils.Events;
using System;
using System.Windows;
using System.Windows.Documents;
using Gardalor;
using Gardalor.GUI;
using static GUISDK.SdkGui;
using GUISDK.Controls;
using GUISDK.Themes;
using Localization;
using Strings = Localization.Strings;
using FishEye;

class FishEyePanelAction : IDisposable
{
    /// <summary>
    /// Raised when the joystick panel should be shown or hidden.
    /// </summary>
    public event EventHandler<EventArg<bool>> VisibilityChanged;
    
    /// <summary>
    /// Raised when the visualisation mode changes.
    /// </summary>
    public event EventHandler<EventArg<FishEyeVisMode>> ModeChanged;

    private readonly FishEyeModeViewModel _viewModel;
    private UIElement _adornedElement;
    private readonly MenuAction _menuAction;

    public FishEyePanelAction(FishEyeVisualisatorSettings settings)
    {
        _viewModel = new FishEyeModeViewModel(settings);
        _viewModel.ModechangedNew += OnModeChanged;
        // The initial check state is taken from the settings' joystick visibility flag.
        _menuAction = new MenuAction(0, 2147483646, null)
        {
            Header = Strings.Plugins.FishEye.FishEyeMenuItem,
            IsPlugin = true,
            IsPluginArchiveAvailable = true,
            IconIndex = 3,
            IsImage = true,
            IsOnlyImage = true,
            PathImage = (System.Windows.Media.Geometry)PathIconDictionary.GetTemplateByName("FishEye24Px"),
            Command = new RelayCommand(OnMenuActionExecute),
            IsCheckable = true,
            IsChecked = settings.IsJoysticsVisible
        };
        // The panel is not built here; it is created each time the menu entry raises CreateAdorner
        // with the element to decorate.
        MenuItem.CreateAdorner += OnCreateAdorner;
    }

    /// <summary>
    /// Menu action that toggles the mode panel.
    /// </summary>
    public MenuAction MenuItem
    {
        get { return _menuAction; }
    }
    
    public void Dispose()
    {
        _viewModel.ModechangedNew -= OnModeChanged;
        MenuItem.CreateAdorner -= OnCreateAdorner;
        // Nothing was ever adorned, so there is no layer to clean up.
        if (_adornedElement == null)
            return;
        
        // The layer is looked up again because the element may no longer sit under an adorner
        // decorator, in which case nothing is removed.
        AdornerLayer layer = AdornerLayer.GetAdornerLayer(_adornedElement);
        if (layer != null)
            RemoveAdorners(layer, _adornedElement);
    }

    private void OnMenuActionExecute(object parameter)
    {
        bool value = !_viewModel.IsVisible;
        _viewModel.IsVisible = value;
        // The value sent is true only when the panel has just been opened and the no-warp choice
        // is not selected. For example, opening the panel while no-warp is selected sends false.
        bool hideJoystics = !_viewModel.IsNoWarpSelected && value;
        RaiseVisibilityChanged(hideJoystics);
    }

    private void OnCreateAdorner(UIElement element)
    {
        var layer = AdornerLayer.GetAdornerLayer(element);
        // Without a layer the panel cannot be shown, so the failure is logged and no adorner is
        // made.
        if (layer == null) {
            SdkGuiFabric.GetAlrMgrLogger().LogError(
                "MenuAction has no adorner layer. FishEye controls may not work properly!");
            return;
        }

        FishEyeModePanel joystics = new FishEyeModePanel {
            DataContext = _viewModel
        };
        ControlAdorner isometricLentehListAdorner =
            new ControlAdorner(element) { Content = joystics };
        isometricLentehListAdorner.IsVisibleChanged += OnAdornerVisibleChanged;

        // Clearing the element's existing adorners first keeps one panel per element when
        // CreateAdorner fires again. It also unhooks their visibility handler so stale adorners
        // stop raising events.
        RemoveAdorners(layer, element);
        layer.Add(isometricLentehListAdorner);
        // Only the most recent element is kept, so Dispose cleans up that element alone.
        _adornedElement = element;
    }

    private void RemoveAdorners(AdornerLayer layer, UIElement element)
    {
        var adorners = layer.GetAdorners(element);
        if (adorners != null)
            foreach (var adorner in adorners) {
                adorner.IsVisibleChanged -= OnAdornerVisibleChanged;
                layer.Remove(adorner);
            }
    }

    private void OnAdornerVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        // Only adorners placed on a list view item that holds a MenuAction are handled; any other
        // sender is ignored.
        var targetItem = (sender as ControlAdorner)?.AdornedElement as System.Windows.Controls.ListViewItem;
        if (!(targetItem?.Content is MenuAction))
            return;

        // All three must hold. For example, with the panel open but the menu item hidden, false is
        // sent.
        bool showPtzControl = _viewModel.IsVisible
                              && targetItem.IsVisible
                              && !_viewModel.IsNoWarpSelected;
        RaiseVisibilityChanged(showPtzControl);
    }

    private void OnModeChanged(object sender, EventArg<FishEyeVisMode> args)
    {
        // Any mode other than the enum's default value counts as visible. Visibility is raised
        // before ModeChanged, so listeners see the visibility first.
        RaiseVisibilityChanged(args.Value != default(FishEyeVisMode));
        ModeChanged?.Invoke(sender, args);
    }

    private void RaiseVisibilityChanged(bool isVisible)
    {
        VisibilityChanged?.Invoke(this, new EventArg<bool>(isVisible));
    }
}
