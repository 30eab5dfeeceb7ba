/*
 * Shows a heat map plan image, lets the user click or drag over it to read brightness values, and
 * passes menu choices for color scheme, opacity and scale to the view model. The constructor sets
 * a shared plugin config context, loads the XAML, binds the view model and hooks ResetOverlay to
 * time selection changes. Mouse down stores a start point and shows the selection rectangle, mouse
 * move resizes it while the pressed flag is set, and mouse up turns both points into fractions of
 * the image size for a value lookup.
 */
using System;
using HeatMaps.Common;
using HeatMaps.GUI.Report;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

internal partial class HeatMapsReportPresentation : UserControl
{
    public HeatMapsReportPresentation(HeatMapPlanViewModel viewModel)
    {
        // Assigned before InitializeComponent, so anything built while the XAML loads that reads
        // PluginConfigContext.Instance sees this reader.
        PluginConfigContext.Instance = viewModel.PluginsConfigReader;
        InitializeComponent();
        DataContext = viewModel;
        // A new time selection hides the rectangle and readout, so a value measured before the
        // change is not left on screen.
        viewModel.TimeSelectionChanged += ResetOverlay;
    }

    /// <summary>
    /// Each group ends with one checked item when the setting matches one of its three values, and
    /// none checked otherwise.
    /// </summary>
    public void LoadSettings(HeatMapsReportSettingsViewModel settings)
    {
        ColorScheme1Item.IsChecked = settings.ColorLegendType == ImageColorScheme.Full;
        ColorScheme0Item.IsChecked = settings.ColorLegendType == ImageColorScheme.Half;
        ColorScheme2Item.IsChecked = settings.ColorLegendType == ImageColorScheme.BlackAndWhite;

        Opacity0Item.IsChecked = settings.Opacity == OpacityTypes.OpacityType10;
        Opacity1Item.IsChecked = settings.Opacity == OpacityTypes.OpacityType50;
        Opacity2Item.IsChecked = settings.Opacity == OpacityTypes.OpacityType100;

        Scale0Item.IsChecked = settings.ScaleType == Scale.Scale1;
        Scale1Item.IsChecked = settings.ScaleType == Scale.Scale3;
        Scale2Item.IsChecked = settings.ScaleType == Scale.Scale5;
    }

    public UserControl ViewRoot => this;
    
    private bool _mousePressed;
    private Point _startPoint = new Point(0,0);

    private void nmScaleP_MouseUp(object sender, MouseButtonEventArgs e)
    {
        _mousePressed = false;
        
        var endPoint = e.GetPosition(heatMapImage);
        
        // Exact equality means the pointer did not move between press and release, so this is
        // treated as a click on one point.
        if (endPoint.X == _startPoint.X && endPoint.Y == _startPoint.Y)
        {
            {
                // Coordinates become fractions of the rendered image size. With a 200 by 400 image
                // and a release at (50, 100), the view model gets 0.25 and 0.25, and a result of
                // 0.734 shows as "73%".
                var point = ((HeatMapPlanViewModel)DataContext).GetPointValue(endPoint.X / heatMapImage.ActualWidth, endPoint.Y / heatMapImage.ActualHeight);
                brightnessIndicator.Text = (point * 100).ToString("0") + "%";
            }
        }
        else
        {
            {
                // Start and end are passed in drag order, so the end point may lie left of or
                // above the start.
                var point = ((HeatMapPlanViewModel)DataContext).GetAverageInRegion(_startPoint.X / heatMapImage.ActualWidth, _startPoint.Y / heatMapImage.ActualHeight, endPoint.X / heatMapImage.ActualWidth, endPoint.Y / heatMapImage.ActualHeight);
                brightnessIndicator.Text = (point * 100).ToString("0") + "%";
            }
        }

        // The readout is placed at the release point, for both a click and a drag.
        CanvasPositionHelper.PlaceElementAtPoint(gridBrightnessIndicator, overlayCanvas, heatMapImage, endPoint);
        gridBrightnessIndicator.Visibility = Visibility.Visible;
    }

    private void nmScale_MouseDown(object sender, MouseButtonEventArgs e)
    {
        var point = e.GetPosition(heatMapImage);
        // Hidden on press so the previous readout does not stay up while a new selection is drawn.
        gridBrightnessIndicator.Visibility = Visibility.Collapsed;
        _mousePressed = true;
        selectionRectangle.Visibility = Visibility.Visible;
        _startPoint = new Point(point.X, point.Y);
        CanvasPositionHelper.SetRectangleBounds(selectionRectangle, overlayCanvas, heatMapImage, _startPoint, point);
    }

    private void nmScale_MouseMove(object sender, MouseEventArgs e)
    {
        var point = e.GetPosition(heatMapImage);

        if (_mousePressed)
        {
            CanvasPositionHelper.SetRectangleBounds(selectionRectangle, overlayCanvas, heatMapImage, _startPoint, point);
        }
    }

    private void comScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ResetOverlay();
    }

    public void ResetOverlay()
    {
        selectionRectangle.Visibility = Visibility.Hidden;
        gridBrightnessIndicator.Visibility = Visibility.Hidden;
    }

    private void ColorSchemeClick(object sender, RoutedEventArgs e)
    {
        // Returns without change when the DataContext is not a HeatMapPlanViewModel.
        if (!(DataContext is HeatMapPlanViewModel viewModel))
            return;

        // Checked in order, so the first checked item wins; if none is checked the view model
        // keeps its value.
        if (ColorScheme1Item.IsChecked)
        {
            viewModel.ColorScheme = ImageColorScheme.Full;
        }
        else if (ColorScheme0Item.IsChecked)
        {
            viewModel.ColorScheme = ImageColorScheme.Half;
        }
        else if (ColorScheme2Item.IsChecked)
        {
            viewModel.ColorScheme = ImageColorScheme.BlackAndWhite;
        }
    }

    private void OpacityClick(object sender, RoutedEventArgs e)
    {
        if (!(DataContext is HeatMapPlanViewModel viewModel))
            return;

        if (Opacity0Item.IsChecked)
        {
            viewModel.Opacity = OpacityTypes.OpacityType10;
        }
        else if (Opacity1Item.IsChecked)
        {
            viewModel.Opacity = OpacityTypes.OpacityType50;
        }
        else if (Opacity2Item.IsChecked)
        {
            viewModel.Opacity = OpacityTypes.OpacityType100;
        }
    }

    private void ScaleClick(object sender, RoutedEventArgs e)
    {
        if (!(DataContext is HeatMapPlanViewModel viewModel))
            return;

        if (Scale0Item.IsChecked)
        {
            viewModel.ScaleType = Scale.Scale1;
        }
        else if (Scale1Item.IsChecked)
        {
            viewModel.ScaleType = Scale.Scale3;
        }
        else if (Scale2Item.IsChecked)
        {
            viewModel.ScaleType = Scale.Scale5;
        }
    }
}
