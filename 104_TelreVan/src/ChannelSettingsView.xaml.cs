/*
 * Lets the user pick logical devices in a checkable tree for a channel's settings. When a view
 * model becomes the data context, the view hands it the tree control. The view model then builds a
 * LogicalDevicesTreeController over that tree and the saved device IDs, mirrors its selected count
 * into SelectedDevicesCount, and turns the current selection into new settings.
 */
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;
using System;
using System.Windows;
using System.Windows.Controls;

public partial class ProWatchChannelSettingsView : UserControl
{
    #region Constructors

    public ProWatchChannelSettingsView()
    {
        InitializeComponent();
        // The tree reaches the view model only through this handler, on each data context change.
        DataContextChanged += HandleDataContextChanged;
    }

    #endregion

    #region Private Methods

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var viewModel = e.NewValue as ProWatchChannelSettingsViewModel;

        // A null or differently typed data context leaves the tree unwired.
        if (viewModel == null)
        {
            return;
        }

        viewModel.SetLogicalDevicesTree(LogicalDevicesTree);
    }

    #endregion
}

internal class ProWatchChannelSettingsViewModel : GUISDK.Helpers.BaseViewModel, IDisposable
{
    #region Private Fields

    private readonly System.Collections.Generic.HashSet<string> _previouslySavedLogicalDeviceIds;

    private LogicalDevicesTreeController _logicalDevicesTreeController;

    #endregion

    #region Public Properties

    public bool IsConnected
    {
        get => NotifyPropertyGet(() => IsConnected);
        set => NotifyPropertySet(() => IsConnected, value);
    }

    public int SelectedDevicesCount
    {
        get => NotifyPropertyGet(() => SelectedDevicesCount);
        private set => NotifyPropertySet(() => SelectedDevicesCount, value);
    }

    #endregion

    #region Constructors

    public ProWatchChannelSettingsViewModel(ProWatchChannelSettings initialSettings)
    {
        // The saved set is kept by reference and passed to every controller this view model
        // creates.
        _previouslySavedLogicalDeviceIds = initialSettings.FilteredLogicalDeviceIds;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Dispose, InitializeLogicalDevicesFilter and BuildChannelSettings all use the controller, so
    /// SetLogicalDevicesTree must be called first.
    /// </summary>
    public void Dispose()
    {
        _logicalDevicesTreeController.ClearTree();
        _logicalDevicesTreeController.SelectedCountChanged -= HandleSelectedCountChanged;
    }

    public void SetLogicalDevicesTree(GUISDK.ExtendedTree logicalDevicesTree)
    {
        // Each call replaces the controller. The previous one is unsubscribed first.
        if (_logicalDevicesTreeController != null)
        {
            _logicalDevicesTreeController.SelectedCountChanged -= HandleSelectedCountChanged;
        }

        _logicalDevicesTreeController = new LogicalDevicesTreeController(logicalDevicesTree, _previouslySavedLogicalDeviceIds);
        _logicalDevicesTreeController.SelectedCountChanged += HandleSelectedCountChanged;
    }

    public void InitializeLogicalDevicesFilter(PwLogDev[] logicalDevices)
    {
        _logicalDevicesTreeController.RebuildLogicalDevicesTree(logicalDevices);
    }

    /// <summary>
    /// Only currently selected IDs go into the new settings, so saved devices that are now
    /// unchecked are dropped. An empty selection yields no IDs, which ProWatchChannelFilter treats
    /// as passing every event.
    /// </summary>
    public ProWatchChannelSettings BuildChannelSettings()
    {
        var proWatchChannelSettings = new ProWatchChannelSettings();

        foreach (var logicalDevice in _logicalDevicesTreeController.SelectedLogicalDevices)
        {
            proWatchChannelSettings.FilteredLogicalDeviceIds.Add(logicalDevice.LogDevID);
        }

        return proWatchChannelSettings;
    }

    #endregion

    #region Private Methods

    private void HandleSelectedCountChanged(int checkedLogicalDevicesCount)
    {
        SelectedDevicesCount = checkedLogicalDevicesCount;
    }

    #endregion
}

internal class LogicalDeviceTreeViewModel : CheckableTreeViewModelWithIcon
{
    #region Public Properties

    public PwLogDev LogicalDevice { get; }

    #endregion

    #region Constructors

    /// <summary>
    /// The description becomes the item's displayed name, and the device itself is kept for
    /// selection tracking.
    /// </summary>
    public LogicalDeviceTreeViewModel(PwLogDev logicalDevice) : base(logicalDevice.Description)
    {
        LogicalDevice = logicalDevice;
    }

    #endregion
}
