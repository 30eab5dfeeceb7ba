/*
 * Acts as the view model for the people-counting settings editor. The constructor reads the
 * plugin's general and channel settings and copies the first alert's values into bindable
 * properties. It then builds three child view models: drawing, counter reset and counting zones.
 * Several setters forward their value to DrawingControlVm, so that object must exist before any of
 * them run. GetChannelSettings and GetGeneralSettings later read the current property values back
 * into new settings objects. The two report-period fields are kept so that duration never exceeds
 * unload frequency.
 */
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Helpers;
using PeopleCounting.Client.GUI.Configurator.CountingZones;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Strings = Localization.Strings;
using SystemHelper = System.Windows.Forms;


namespace PeopleCounting.Client.GUI.Configurator
{
    /// <summary>
    /// Holds editor state for one channel; the window binds to it and hands its sub-viewmodels to
    /// the drawing control and zone editor.
    /// </summary>
    class PeopleCountingSettingsEditorVm : BaseViewModel
    {
        /// <summary>
        /// Backing field for SavePCDataDuration, kept by hand instead of through NotifyPropertySet
        /// so both setters can adjust each other's value.
        /// </summary>
        private PeopleCountingReportPeriodDuration _savePcDataDuration;
        /// <summary>
        /// Backing field for SavePCDataUnloadFrequency; together with the field above it keeps
        /// duration no greater than frequency.
        /// </summary>
        private PeopleCountingReportPeriodDuration _savePcDataUnloadFrequency;

        /// <summary>
        /// Order matters: resolve settings, create DrawingControlVm, fill values, then build the
        /// zones view model and commands.
        /// </summary>
        public PeopleCountingSettingsEditorVm(Gardalor.PluginSettings settings, ISettingsHost settingsHost)
        {
            // Missing general settings fall back to defaults so the editor can open for an
            // unconfigured plugin.
            var genSettings = ((GeneralSettings)settings.generalSettings) ?? new GeneralSettings();

            // Either the stored channel settings or freshly built defaults; only Alerts[0] of this
            // object is ever read.
            ChannelSettings prevSettings;
            if (settings.channelSpecificSettings != null)
                prevSettings = (ChannelSettings)settings.channelSpecificSettings;
            else
            {
                // With no channel settings, defaults get a people-counting alert added so
                // Alerts[0] below always exists.
                prevSettings = ChannelSettings.GetDefaultSettings();
                // The alert type matches the one GetChannelSettings produces, so a first save
                // round-trips into the same slot.
                AlertSettings newAlertSetting = new AlertSettings(AlertType.PeopleCounting);
                prevSettings.Alerts.Add(newAlertSetting);
            }
            // DrawingControlVm must exist before FillValuesFromSettings, since setters like
            // PCVariant and IsFirstDirectionPc forward values to it.
            DrawingControlVm = new DrawingControlVm(prevSettings.Alerts[0]);

            FillValuesFromSettings(prevSettings, genSettings);

            // Host settings for the channel are fetched from the settings host and passed to the
            // zones view model.
            var hostSettings = settingsHost.GetChannelSettingsInfo().HostSettings;
            // A fixed Guid is handed to the zones view model together with the host settings and
            // stored zones.
            var vsGuid = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
            // Built from the general settings' zones; GetGeneralSettings later reads them back
            // through GetWorkTimeZones.
            PeopleCountingZonesSettingsVm = new PeopleCountingZonesSettingsVm(genSettings.CountingZones, hostSettings, vsGuid);


            // Bound to the view; ChangeDirection flips IsFirstDirectionPc, which in turn updates
            // the drawing control.
            ChangeDirectionCommand = new RelayCommand(ChangeDirection);
            // Opens the warning and folder dialog sequence in SavePcDataChooseDirectory.
            SelectPcDataSavePathCommand = new RelayCommand(SavePcDataChooseDirectory);
        }

        #region Properties
        public ICommand ChangeDirectionCommand { get; }
        public ICommand SelectPcDataSavePathCommand { get; }

        public Direction Direction
        {
            get => NotifyPropertyGet(() => Direction);
            set => NotifyPropertySet(() => Direction, value);
        }

        public PeopleCountingMethod PCMethod
        {
            get => NotifyPropertyGet(() => PCMethod);
            set
            {
                // The value is read back through the getter after storing, so the optical-flow
                // flag follows whatever PCMethod now holds.
                NotifyPropertySet(() => PCMethod, value);
                // Changing the method also sets the optical-flow flag, which is forwarded to the
                // drawing control.
                IsOpticalFlowSelected = PCMethod == PeopleCountingMethod.OpticalFlow;
            }
        }

        public OpticalFlowSensitivity OFSensitivity
        {
            get => NotifyPropertyGet(() => OFSensitivity);
            set => NotifyPropertySet(() => OFSensitivity, value);
        }

        public PeopleCountingVariant PCVariant
        {
            get => NotifyPropertyGet(() => PCVariant);
            set
            {
                NotifyPropertySet(() => PCVariant, value);
                // Runs on every assignment, including during FillValuesFromSettings, which is why
                // DrawingControlVm is created first.
                DrawingControlVm.CountingVariant = PCVariant;
            }
        }

        public bool FullFrameOpticalFlow
        {
            get => NotifyPropertyGet(() => FullFrameOpticalFlow);
            set => NotifyPropertySet(() => FullFrameOpticalFlow, value);
        }

        public bool IsSavePCData
        {
            get => NotifyPropertyGet(() => IsSavePCData);
            set => NotifyPropertySet(() => IsSavePCData, value);
        }

        public PeopleCountingReportPeriodDuration SavePCDataDuration
        {
            get => _savePcDataDuration;
            set
            {
                // The comparison below uses the enums' underlying values, so the rule depends on
                // their declaration order.
                _savePcDataDuration = value;
                // Keeps the rule duration <= unload frequency: raising the duration past the
                // frequency pulls the frequency up with it.
                if (_savePcDataDuration > _savePcDataUnloadFrequency)
                {
                    _savePcDataUnloadFrequency = _savePcDataDuration;
                    OnPropertyChanged(nameof(SavePCDataUnloadFrequency));
                }
                // When the frequency was adjusted, its change notice is raised before this one, so
                // bindings see both new values.
                OnPropertyChanged(nameof(SavePCDataDuration));
            }
        }

        public PeopleCountingReportPeriodDuration SavePCDataUnloadFrequency
        {
            get => _savePcDataUnloadFrequency;
            set
            {
                _savePcDataUnloadFrequency = value;
                // Mirror of the rule above: lowering the frequency below the duration pulls the
                // duration down.
                if (_savePcDataDuration > _savePcDataUnloadFrequency)
                {
                    // Lowering frequency clamps duration to the same value rather than to any
                    // smaller one.
                    _savePcDataDuration = _savePcDataUnloadFrequency;
                    OnPropertyChanged(nameof(SavePCDataDuration));
                }
                OnPropertyChanged(nameof(SavePCDataUnloadFrequency));
            }
        }

        public string PathToSavedPcData
        {
            get => NotifyPropertyGet(() => PathToSavedPcData);
            set => NotifyPropertySet(() => PathToSavedPcData, value);
        }

        public bool IsFirstDirectionPc
        {
            get => NotifyPropertyGet(() => IsFirstDirectionPc);
            set
            {
                NotifyPropertySet(() => IsFirstDirectionPc, value);
                // Keeps the drawing control's direction display in step with the stored flag.
                DrawingControlVm.IsFirstDirection = IsFirstDirectionPc;
            }
        }

        public bool IsOpticalFlowSelected
        {
            get => NotifyPropertyGet(() => IsOpticalFlowSelected);
            set
            {
                NotifyPropertySet(() => IsOpticalFlowSelected, value);
                // Set only through the PCMethod setter or by binding; it decides whether the
                // drawing control shows the optical-flow mode.
                DrawingControlVm.IsOpticalFlow = IsOpticalFlowSelected;
            }
        }

        public bool ShowRecommendedSize
        {
            get => NotifyPropertyGet(() => ShowRecommendedSize);
            set
            {
                NotifyPropertySet(() => ShowRecommendedSize, value);
                DrawingControlVm.ShowRecommendedSize = ShowRecommendedSize;
            }
        }

        public bool ShowTrajectories
        {
            get => NotifyPropertyGet(() => ShowTrajectories);
            set
            {
                NotifyPropertySet(() => ShowTrajectories, value);
                DrawingControlVm.ShowTrajectories = ShowTrajectories;
            }
        }

        public PeopleCountingZonesSettingsVm PeopleCountingZonesSettingsVm
        {
            get => NotifyPropertyGet(() => PeopleCountingZonesSettingsVm);
            set => NotifyPropertySet(() => PeopleCountingZonesSettingsVm, value);
        }

        public DrawingControlVm DrawingControlVm
        {
            get => NotifyPropertyGet(() => DrawingControlVm);
            set => NotifyPropertySet(() => DrawingControlVm, value);
        }

        public PeopleCountingCounterSettingsVm PeopleCountingCounterSettingsVm
        {
            get => NotifyPropertyGet(() => PeopleCountingCounterSettingsVm);
            set => NotifyPropertySet(() => PeopleCountingCounterSettingsVm, value);
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// Builds a new alert object from current state instead of changing the one loaded in the
        /// constructor. The object size is stored relative to the canvas, e.g. a 96-pixel-wide
        /// rectangle on a 480-pixel canvas gives ObjWidth_PC 0.2. Points come from the drawing
        /// control.
        /// </summary>
        public AlertSettings GetChannelSettings()
        {
            return new AlertSettings(AlertType.PeopleCounting)
            {
                Direction = Direction,
                PCMethod = PCMethod,
                OFSensitivity = OFSensitivity,
                PCVariant = PCVariant,
                FullFrameOpticalFlow = FullFrameOpticalFlow,
                IsSavePCData = IsSavePCData,
                SavePCDataDuration = SavePCDataDuration,
                SavePCDataUnloadFrequency = SavePCDataUnloadFrequency,
                PathToSavedPCData = PathToSavedPcData,
                IsFirstDirectionEnter_PeopleCounting = IsFirstDirectionPc,
                ObjWidth_PC = (float)(DrawingControlVm.HumanRectAbs.Width / DrawingControlVm.CanvasWidth),
                ObjHeight_PC = (float)(DrawingControlVm.HumanRectAbs.Height / DrawingControlVm.CanvasHeight),
                Points = this.DrawingControlVm.GetPoints()
            };
        }

        /// <summary>
        /// Only the general reset period and zero time are copied; the channel-specific reset
        /// values held by the counter view model do not appear here.
        /// </summary>
        public GeneralSettings GetGeneralSettings()
        {
            var generalSettings = new GeneralSettings
            {
                CountingPeriodType = this.PeopleCountingCounterSettingsVm.GeneralCounterSettings.SelectedResetPeriod,
                ZeroCountingTime = this.PeopleCountingCounterSettingsVm.GeneralCounterSettings.ZeroCountingTimeLocal
            };
            // Zones are appended to the new settings object's collection rather than assigned.
            generalSettings.CountingZones.AddRange(PeopleCountingZonesSettingsVm.GetWorkTimeZones());
            return generalSettings;
        }

        public void SetCounters(int inCount, int outCount)
        {
            // Forwarding only; the drawing control shows the in and out counts.
            DrawingControlVm.SetCounters(inCount, outCount);
        }
        #endregion  //Methods

        #region Private methods
        /// <summary>
        /// Only the first alert is read, so any further alerts in the channel settings are ignored
        /// here. Each assignment goes through its setter, so forwarding to DrawingControlVm and the
        /// duration/frequency clamping both apply while loading.
        /// </summary>
        private void FillValuesFromSettings(ChannelSettings settings, GeneralSettings genSettings)
        {
            AlertSettings alertSettings = settings.Alerts[0];
            Direction = alertSettings.Direction;
            PCMethod = alertSettings.PCMethod;
            OFSensitivity = alertSettings.OFSensitivity;
            PCVariant = alertSettings.PCVariant;
            FullFrameOpticalFlow = alertSettings.FullFrameOpticalFlow;
            IsSavePCData = alertSettings.IsSavePCData;
            // Duration is set before frequency; if the stored duration exceeds the default
            // frequency it first raises the frequency, then the stored frequency may lower the
            // duration back to itself.
            SavePCDataDuration = alertSettings.SavePCDataDuration;
            // If the stored pair breaks the rule, this setter lowers the duration to the stored
            // frequency, so the loaded pair always ends up ordered.
            SavePCDataUnloadFrequency = alertSettings.SavePCDataUnloadFrequency;
            PathToSavedPcData = alertSettings.PathToSavedPCData;
            IsFirstDirectionPc = alertSettings.IsFirstDirectionEnter_PeopleCounting;

            // Both the general and the channel reset settings are passed so the counter editor can
            // switch between them.
            this.PeopleCountingCounterSettingsVm = new PeopleCountingCounterSettingsVm(genSettings.ZeroCountingTime, genSettings.CountingPeriodType, settings.ZeroCountingTimeLocal, settings.CountingPeriodType, settings.UseChannelResetCounterSettings);
        }

        private void ChangeDirection(object o)
        {
            // Goes through the property setter, so the drawing control's IsFirstDirection flips
            // too.
            IsFirstDirectionPc = !IsFirstDirectionPc;
        }

        /// <summary>
        /// The command argument is ignored. The message box blocks until dismissed, and only then
        /// does the folder dialog open.
        /// </summary>
        private void SavePcDataChooseDirectory(object o)
        {
            string warning = Strings.Common.Action.SaveFrameActionOpenFolderDialogWarning;
            string message = Strings.GUI.Tracker.DialogWindow.Warning;
            // The warning is always shown before the folder dialog opens.
            McMessageBox.Show(null, warning, message, McMessageBoxButton.OK, MessageBoxType.Warning);
            // The using block disposes the WinForms dialog once the result and path have been
            // read.
            using (SystemHelper.FolderBrowserDialog folderDlg = new SystemHelper.FolderBrowserDialog())
            {
            bool confirmed = folderDlg.ShowDialog() == SystemHelper.DialogResult.OK;
            // The path changes only when the user confirms with OK; cancelling keeps the previous
            // value.
            if (confirmed) PathToSavedPcData = folderDlg.SelectedPath;
            }
        }
        #endregion //Private methods
    }
}
