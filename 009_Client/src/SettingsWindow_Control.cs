using System;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using GUISDK;
using QueueCounter.Common;

/// <summary>
/// Represents a window for changing settings of the queue counter.
/// </summary>
/// <remarks>
/// This class is implemented as a partial class and inherits from the System.Windows.Window class.
/// It is used to create and display a window for editing the queue detection zones of a channel.
/// </remarks>
internal sealed partial class QueueCounterSettingsWindow : Window, IComponentConnector, IDisposable
{
    public QueueCounterSettingsWindow()
    {
        InitializeComponent();
        // Bindings and handlers are wired only once a view model arrives as DataContext, not at
        // construction.
        DataContextChanged += OnDataContextChanged;
    }

    public void Dispose()
    {
        // Only the zone editor is disposed. The window holds nothing else that needs disposing.
        ZoneEditor.Dispose();
    }

    /// <summary>
    /// Binds the ZoneEditor object to the QueueCounterViewModel set as the data context.
    /// </summary>
    /// <remarks>
    /// This method is a DataContextChanged event handler.
    /// It sets up event handlers for adding new zones, deleting zones, and closing the window.
    /// The SelectedIndex property of the ZoneEditor is bound to the SelectedZoneIndex property of the view model.
    /// The ZoneList property of the ZoneEditor is bound to the ZonesList property of the view model.
    /// Finally, it initializes the ZoneEditor with the channel ID and the contours of the detection zones
    /// returned by <see cref="QueueCounterViewModel.BuildChannelSettings()"/>.
    /// </remarks>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The DependencyPropertyChangedEventArgs object.</param>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Any other DataContext, including null, leaves the editor unwired.
        if (DataContext is QueueCounterViewModel viewModel)
        {
            // Handlers are added each time a matching view model is assigned and are never removed
            // here. Assigning one again subscribes its methods a second time.
            ZoneEditor.AddNewZoneAction += viewModel.OnAddNewZoneAction;
            ZoneEditor.DeleteZoneAction += viewModel.RemoveZoneById;
            Closing += viewModel.OnWindowClosing;

            // The Source is set to the view model explicitly, so the binding does not depend on
            // the editor's own DataContext.
            Binding selectedIndexBinding = new Binding("SelectedZoneIndex")
            {
                Mode = BindingMode.TwoWay,
                Source = DataContext,
            };
            ZoneEditor.SetBinding(ZoneEditorPolygon.SelectedIndexProperty, selectedIndexBinding);

            Binding zoneListBinding = new Binding("ZonesList")
            {
                Mode = BindingMode.TwoWay,
                Source = DataContext,
            };
            ZoneEditor.SetBinding(ZoneEditorPolygon.ZoneListProperty, zoneListBinding);

            // The editor receives a separate collection of contours built from the current channel
            // settings, apart from the bound ZonesList.
            ObservableCollection<ZonePolygon> contours = new ObservableCollection<ZonePolygon>();
            foreach (QueueDetectionZone zone in viewModel.BuildChannelSettings().DetectionZones)
            {
                contours.Add(zone.Contour);
            }
            ZoneEditor.Initialize(viewModel.ChannelId, contours, 16u, false);
        }
    }
}
