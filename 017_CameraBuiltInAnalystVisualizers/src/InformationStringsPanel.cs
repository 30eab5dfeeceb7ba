/*
 * Hosts a view of camera information strings on a WPF canvas. The constructor creates the view
 * model and the view, adds the view to the canvas and subscribes to the canvas size changes. Each
 * strings event replaces the view model's strings, and Detach removes the size subscription.
 */
#region

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.InformationStrings;
using GUISDK.Helpers;
using IPluginVisualizerSet = Gardalor.GUI.IPluginVisualizerSet;

#endregion

/// <summary>
/// Внутренний класс для создания и обновления панели информации при визуализации плагина,
/// созданного для просмотра информационных строк камеры
/// </summary>
internal class InformationStringsPanel
{
    /// <summary>
    /// Vertical offset of the view inside the canvas; the same amount is subtracted from the canvas
    /// height when the view is sized.
    /// </summary>
    private const int InformationStringsPanelTopIfHasTime = 30;

    private readonly Canvas _canvas;
    private readonly InformationStringsViewModel _informationStringsGridViewModel;
    private readonly InformationStringsView _informationPanelView;

    public InformationStringsPanel(Canvas canvas)
    {
        _informationStringsGridViewModel = new InformationStringsViewModel();
        _informationPanelView = new InformationStringsView { DataContext = _informationStringsGridViewModel };

        _canvas = canvas;
        _canvas.Children.Add(_informationPanelView);
        // Visibility and size are set only by this handler, so they first take effect on the first
        // canvas size change.
        _canvas.SizeChanged += OnCanvasFrameSizeChanged;

        Canvas.SetLeft(_informationPanelView, 0);
        Canvas.SetTop(_informationPanelView, InformationStringsPanelTopIfHasTime);
    }

    public void Detach()
    {
        _canvas.SizeChanged -= OnCanvasFrameSizeChanged;
    }

    public void OnInformationStringsUpdated(CameraBuiltInUpdatingInformationStringsEvent stringsEvent)
    {
        var displayingStrings = stringsEvent.DisplayingStings;
        _informationStringsGridViewModel.UpdateInformationStrings(displayingStrings);
    }

    private void OnCanvasFrameSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var panel = sender as Panel;

        if (panel == null)
        {
            return;
        }

        // A canvas narrower than 370 units collapses the view and skips resizing. For example, a
        // 500 by 400 canvas gives a visible 500 by 370 view, and a canvas height under 30 clamps
        // the view height to 0.
        if (panel.ActualWidth < 370)
        {
            _informationPanelView.Visibility = Visibility.Collapsed;
            return;
        }

        _informationPanelView.Visibility = Visibility.Visible;
        _informationPanelView.Height = Math.Max(0, panel.ActualHeight - InformationStringsPanelTopIfHasTime);
        _informationPanelView.Width = panel.ActualWidth;
    }
}
