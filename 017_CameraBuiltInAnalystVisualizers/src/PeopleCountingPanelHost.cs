/*
 * Owns one PeopleCountingPanel whose DataContext is a PeopleCountingViewModel it creates, pinned
 * to the right edge of the given canvas and 30 units below its top. Callers pass counter events
 * through UpdateCounts and the show flag through SetPanelEnabled; both only write view model
 * properties. The canvas SizeChanged handler sizes the panel to the canvas or collapses it on
 * narrow canvases. Dispose detaches that handler, so the host can be replaced without the old
 * handler touching a removed panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Basic.Device.Analysts.PeopleCounting;

/// <summary>
/// Places the panel on the channel canvas and passes counter events to its view model. Dispose
/// detaches the size handler and removes the panel from the canvas.
/// </summary>
class PeopleCountingPanelHost : IDisposable
{
    readonly Canvas _canvas;
    readonly PeopleCountingPanel _panel;
    /// <summary>
    /// Created here and never replaced, so the panel's DataContext stays the same object for the
    /// host's lifetime.
    /// </summary>
    readonly PeopleCountingViewModel _viewModel;

    public PeopleCountingPanelHost(Canvas canvas)
    {
        _viewModel = new PeopleCountingViewModel();
        _panel = new PeopleCountingPanel();
        _panel.DataContext = _viewModel;
        _canvas = canvas;
        // The panel is added before its position is set; Canvas.SetRight and SetTop are attached
        // properties, so their order relative to Add does not matter.
        _canvas.Children.Add(_panel);
        _canvas.SizeChanged += Canvas_SizeChanged;
        Canvas.SetRight(_panel, 0d);
        // This 30-unit top offset matches the 30 subtracted from the height in Canvas_SizeChanged,
        // so the panel ends at the canvas bottom.
        Canvas.SetTop(_panel, 30d);
    }

    public void Dispose()
    {
        _canvas.SizeChanged -= Canvas_SizeChanged;
        _canvas.Children.Remove(_panel);
    }

    public void UpdateCounts(CameraBuiltInPeopleCountersUpdatedEvent countersEvent)
    {
        // Each count is copied next to its alarm flag, field by field, with no check that values
        // changed since the last event.
        _viewModel.EnteredPeopleCount = countersEvent.EnteredPeopleCount;
        _viewModel.IsEnteredPeopleAlarm = countersEvent.IsEnteredPeopleAlarm;
        _viewModel.ExitedPeopleCount = countersEvent.ExitedPeopleCount;
        _viewModel.IsExitedPeopleAlarm = countersEvent.IsExitedPeopleAlarm;
        _viewModel.CapacityCount = countersEvent.CapacityCount;
        _viewModel.IsCapacityAlarm = countersEvent.IsCapacityAlarm;
        _viewModel.TotalPeopleCount = countersEvent.TotalPeopleCount;
        _viewModel.IsTotalPeopleAlarm = countersEvent.IsTotalPeopleAlarm;
    }

    public void SetPanelEnabled(bool isEnabled)
    {
        _viewModel.IsPeopleCountingPanelEnabled = isEnabled;
    }

    void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Only the sender is used, and any sender that is not a Panel is ignored.
        var container = sender as Panel;
        if (container == null)
        {
            return;
        }

        // Canvases narrower than 370 units hide the panel entirely instead of shrinking it; width
        // and height keep their last values.
        if (container.ActualWidth < 370d)
        {
            _panel.Visibility = Visibility.Collapsed;
            return;
        }

        _panel.Visibility = Visibility.Visible;
        // Example: a 800 by 600 canvas gives a panel 800 wide and 570 high; a canvas 20 high
        // clamps the height to 0 instead of a negative value.
        _panel.Height = Math.Max(0d, container.ActualHeight - 30d);
        _panel.Width = container.ActualWidth;
    }
}
