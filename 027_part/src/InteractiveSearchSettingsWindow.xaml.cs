/*
 * Code-behind for the settings window, which takes its `InteractiveSearchChannelSettingsViewModel`
 * from `DataContext`. When `DataContext` changes, the window caches the view model and sets up the
 * zone editor with the view model's single detection zone. The min/max size button first clamps
 * the stored relative rectangles into the unit frame, then opens a size editor dialog. If the user
 * confirms, new positions go to the view model and new sizes go to the sliders.
 * `OnDataContextChanged` must run before the button handler, because the handler dereferences the
 * cached view model without a null check.
 */
using System;
using Common;
using InteractiveSearch.Common;
using System.Windows;

/// <summary>
/// Логика взаимодействия для InteractiveSearchSettingsWindow.xaml
/// </summary>
partial class InteractiveSearchSettingsWindow
{
    /// <summary>
    /// This field stays null until `DataContext` is set, and it becomes null again whenever
    /// `DataContext` is cleared.
    /// </summary>
    private InteractiveSearchChannelSettingsViewModel _viewModelCategoryDetection;

    public InteractiveSearchSettingsWindow()
    {
        InitializeComponent();
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A `DataContext` of any other type makes this cast throw; null goes through and ends the
        // method at the check below.
        _viewModelCategoryDetection = (InteractiveSearchChannelSettingsViewModel)DataContext;
        if (_viewModelCategoryDetection == null)
        {
            return;
        }

        PrepareZoneEditor(_viewModelCategoryDetection.ChannelId);
    }

    private void PrepareZoneEditor(Guid channelId)
    {
        // The binding source is the window itself, not the view model, so `ZonesList` is resolved
        // on this class and kept in sync both ways.
        var zoneListBinding = new System.Windows.Data.Binding
        {
            Path = new PropertyPath("ZonesList"),
            Mode = System.Windows.Data.BindingMode.TwoWay,
            Source = this
        };
        ZoneEditor.SetBinding(GUISDK.ZoneEditorBrush.ZoneListProperty, zoneListBinding);

        // A zone is created only when the view model has none, so a zone that already exists is
        // kept as it is.
        if (_viewModelCategoryDetection.DetectionZone == null)
        {
            _viewModelCategoryDetection.DetectionZone = new GUISDK.ZoneBase((int) 40, (int) 30);
        }

        // The editor receives a one-element collection that holds the view model's own zone
        // instance, not a new zone.
        var zones = new System.Collections.ObjectModel.Collection<GUISDK.ZoneBase>
        {
            _viewModelCategoryDetection.DetectionZone
        };

        ZoneEditor.Initialize(channelId, zones);

    }
    
    
    private void BtnMinMaxSizeSetup_Click(object sender, RoutedEventArgs e)
    {
        // The clamp moves X so the rectangle ends at the right edge and leaves the width alone.
        // For example, X 0.8 with width 0.3 sums to 1.1, so X becomes 0.7.
        if (_viewModelCategoryDetection.MaxObjX + _viewModelCategoryDetection.MaxObjWidth > 1)
        {
            _viewModelCategoryDetection.MaxObjX = (float) (1 - _viewModelCategoryDetection.MaxObjWidth);
        }

        if (_viewModelCategoryDetection.MaxObjY + _viewModelCategoryDetection.MaxObjHeight > 1)
        {
            _viewModelCategoryDetection.MaxObjY = (float) (1 - _viewModelCategoryDetection.MaxObjHeight);
        }

        if (_viewModelCategoryDetection.MinObjX + _viewModelCategoryDetection.MinObjWidth > 1)
        {
            _viewModelCategoryDetection.MinObjX = (float) (1 - _viewModelCategoryDetection.MinObjWidth);
        }

        if (_viewModelCategoryDetection.MinObjY + _viewModelCategoryDetection.MinObjHeight > 1)
        {
            _viewModelCategoryDetection.MinObjY = (float) (1 - _viewModelCategoryDetection.MinObjHeight);
        }

        var minObjSize = new Rect(
            _viewModelCategoryDetection.MinObjX,
            _viewModelCategoryDetection.MinObjY,
            _viewModelCategoryDetection.MinObjWidth,
            _viewModelCategoryDetection.MinObjHeight);

        var maxObjSize = new Rect(
            _viewModelCategoryDetection.MaxObjX,
            _viewModelCategoryDetection.MaxObjY,
            _viewModelCategoryDetection.MaxObjWidth,
            _viewModelCategoryDetection.MaxObjHeight);

        var minMaxSizeEditor = new GUISDK.Controls.MinMaxSizeEditor
        (
            _viewModelCategoryDetection.ChannelId,
            640,
            480,
            minObjSize,
            maxObjSize
        );
        var sizesWindow = new GUISDK.DialogWindow(this, Localization.Strings.Plugins.AbandonedObject.SizeWindowTitle, minMaxSizeEditor);
        var dialogResult = sizesWindow.ShowDialog();
        // Cancel or close (false or null) returns here, but the clamped positions written above
        // stay in the view model.
        if (!(dialogResult ?? false))
        {
            return;
        }

        var minObjSizeNew = new Rect(
                minMaxSizeEditor.RelativeRectMin.X,
                minMaxSizeEditor.RelativeRectMin.Y,
                minMaxSizeEditor.RelativeRectMin.Width,
                minMaxSizeEditor.RelativeRectMin.Height);

        var maxObjSizeNew = new Rect(
                minMaxSizeEditor.RelativeRectMax.X,
                minMaxSizeEditor.RelativeRectMax.Y,
                minMaxSizeEditor.RelativeRectMax.Width,
                minMaxSizeEditor.RelativeRectMax.Height);

        // Only positions are written to the view model here; widths and heights are pushed into
        // the sliders instead.
        this._viewModelCategoryDetection.MinObjX = (float)minObjSizeNew.X;
        this._viewModelCategoryDetection.MinObjY = (float)minObjSizeNew.Y;
        this._viewModelCategoryDetection.MaxObjX = (float)maxObjSizeNew.X;
        this._viewModelCategoryDetection.MaxObjY = (float)maxObjSizeNew.Y;

        this.MinWidthSlider.Value = minObjSizeNew.Width;
        this.MinHeightSlider.Value = minObjSizeNew.Height;
        this.MaxWidthSlider.Value = maxObjSizeNew.Width;
        this.MaxHeightSlider.Value = maxObjSizeNew.Height;
    }
}
