/*
 * Hosts the scheduled report settings editor as a user control. The constructor builds a
 * ScheduledReportSettingsEditorVm from the parking zones and binds it as DataContext. The control
 * then reports that view model's validity and settings to the report host. Validity changes are
 * relayed as SettingsChanged, while CapabilityChanged fires only when NotifyCapabilityChanged is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Gardalor.ScheduledReports;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Configurator.ScheduledReports
{
    /// <summary>
    /// Interaction logic for ScheduledReportSettingsControl.xaml
    /// </summary>
    internal partial class ScheduledReportSettingsControl : UserControl, BasicScheduledReportSettingsControl
    {
        public event Action<IScheduledReportCapability> CapabilityChanged;
        public event Action SettingsChanged; 

        public ScheduledReportSettingsControl(IEnumerable<ParkingZoneSettings> parkingZonesList, IScheduledReportCapability scheduledReportCapability)
        {
            Capability = scheduledReportCapability;
            InitializeComponent();
            ViewModel = new ScheduledReportSettingsEditorVm(parkingZonesList);
            this.DataContext = ViewModel;
            ViewModel.AreAllPropertiesValidChanged += OnAreAllPropertiesValidChanged;
        }

        public ScheduledReportSettingsEditorVm ViewModel { get; }

        public IScheduledReportCapability Capability { get; }

        public bool AreSettingsValid => ViewModel.AreAllPropertiesValid;

        bool IReportSettingsController.IsReady => AreSettingsValid;

        /// <summary>
        /// Adding or removing a DataChanged handler adds or removes it on SettingsChanged, so both
        /// names share one invocation list.
        /// </summary>
        event Action IReportSettingsController.DataChanged { add { SettingsChanged += value; } remove { SettingsChanged -= value; } }

        public IScheduledReportSettings GetReportSettings() => ViewModel.GetReportSettings();

        public void SetReportPeriod(TimeSpan period)
        {
            
        }

        public void NotifyCapabilityChanged()
        {
            // Passes the same Capability instance each time, so callers change it first; VitClient
            // sets its content type and then calls this.
            CapabilityChanged?.Invoke(Capability);
        }

        private void OnAreAllPropertiesValidChanged()
        {
            SettingsChanged?.Invoke();
        }
    }
}
