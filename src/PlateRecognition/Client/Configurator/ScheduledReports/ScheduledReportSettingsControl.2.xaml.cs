/*
 * Hosts the scheduled report settings editor as a control: the view model passed in becomes the
 * DataContext, and report settings are read straight from it when asked for.
 */
using System;
using System.Windows.Controls;
using Gardalor.ScheduledReports;

namespace PlateRecognition.Client.Configurator.ScheduledReports
{
    /// <summary>
    /// Логика взаимодействия для ScheduledReportSettingsControl.xaml
    /// </summary>
    internal partial class ScheduledReportSettingsControl : UserControl, IScheduledReportSettingsControl
    {
        private readonly ScheduledReportSettingsEditorVm _viewModel;
        public IScheduledReportCapability Capability { get; }

        /// <summary>
        /// Capability is stored before InitializeComponent runs, and the view model is kept both as
        /// a field for GetReportSettings and as the DataContext for bindings.
        /// </summary>
        public ScheduledReportSettingsControl(ScheduledReportSettingsEditorVm viewModel, IScheduledReportCapability scheduledReportCapability)
        {
            Capability = scheduledReportCapability;
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        public event Action<IScheduledReportCapability> CapabilityChanged;
        public event Action SettingsChanged;

        public bool AreSettingsValid
        {
            get { return true; }
        }

        bool IReportSettingsController.IsReady => AreSettingsValid;

        /// <summary>
        /// Handlers added through the interface's DataChanged go into SettingsChanged's invocation
        /// list, so both event names share one set of subscribers.
        /// </summary>
        event Action IReportSettingsController.DataChanged { add { SettingsChanged += value; } remove { SettingsChanged -= value; } }

        public IScheduledReportSettings GetReportSettings()
        {
            return _viewModel.GetReportSettings();
        }

        public void SetReportPeriod(TimeSpan period)
        {
        }
    }
}
