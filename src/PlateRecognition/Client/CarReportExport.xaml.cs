/*
 * Lets the user choose report filters and export plate-recognition archive events to a file.
 * Initialize must run first: it stores the context, prepares the settings view model and channel
 * tree, creates the ReportExport worker and applies default filters. StartExport then builds the
 * filters, asks for a target file and runs the export behind a wait dialog, with IsExportStarted
 * blocking a second start.
 */
using GUISDK.Controls;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Report;
using PlateRecognition.Client.Report.Export;
using PlateRecognition.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GUISDK.Helpers;
using Gardalor.GUI;
using WaitDialog = GUISDK.Controls.WaitDialog;

namespace PlateRecognition.Client
{
    internal partial class CarReportExport
    {
        #region Поля и свойства

        /// <summary>
        /// Bound as the DataContext of the settings control in the constructor, so edits in the UI
        /// land here and GetSearchOptions reads them back.
        /// </summary>
        private readonly CarReportSettingsVm _carReportSettingsVm = new CarReportSettingsVm();

        #region Dependency Property

        /// <summary>
        /// Команда на старт экспорта
        /// </summary>
        public static readonly DependencyProperty StartExportCommandProperty =
         DependencyProperty.Register("StartExportCommand", typeof(ICommand),
             typeof(CarReportExport), new PropertyMetadata());
        public ICommand StartExportCommand
        {
            get { return (ICommand)GetValue(StartExportCommandProperty); }
            set { SetValue(StartExportCommandProperty, value); }
        }

        /// <summary>
        /// Команда на закрытие окна
        /// </summary>
        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register("CloseCommand", typeof(ICommand),
                typeof(CarReportExport), new PropertyMetadata());
        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }

        /// <summary>
        /// Свойство, определяющее начался ли процесса экспорта
        /// </summary>
        public static readonly DependencyProperty IsExportStartedProperty =
            DependencyProperty.Register("IsExportStarted", typeof(bool),
                typeof(CarReportExport), new PropertyMetadata());
        /// <summary>
        /// True only from a confirmed file choice until the export ends or fails; StartExport
        /// checks it first to ignore repeated clicks.
        /// </summary>
        public bool IsExportStarted
        {
            get { return (bool)GetValue(IsExportStartedProperty); }
            set { SetValue(IsExportStartedProperty, value); }
        }

        #endregion


        /// <summary>
        /// Created in Initialize, so StartExport needs Initialize to have run.
        /// </summary>
        private ReportExport _reportExport;

        private ICarContext _carContext;

        #endregion

        public CarReportExport()
        {
            InitializeComponent();
            StartExportCommand = new RelayCommand(StartExport);
            CloseCommand = new RelayCommand(CloseWindow);
            CarReportSettings.DataContext = _carReportSettingsVm;
        }

        #region Методы

        private void CloseWindow(object o)
        {
            // If the control sits in no styled window, nothing is closed.
            var window = this.FindAncestor<McStyledWindow>();
            window?.Close();
        }

        /// <summary>
        /// Declared async void as a command handler, so exceptions are caught and logged here
        /// rather than rethrown, and the flag is cleared on both paths.
        /// </summary>
        private async void StartExport(object o)
        {
            try
            {
                if (IsExportStarted) return;
                // Filters are built before the save dialog, so a failure while reading the options
                // aborts without asking for a file.
                var filters = await GetSearchOptions();

                // Cancelling returns before the flag is set, leaving the control ready for another
                // attempt.
                if (!_reportExport.ShowFileSaveDialogSynchronously())
                    return;

                IsExportStarted = true;
                using (var ww = new WaitDialog(null, Localization.Strings.AutoVPRSPlugin.Reports.ExportStarting,
                    host =>
                    {
                        // The work delegate blocks on the export task until it finishes; the host
                        // argument is unused and the null result is not read.
                        _reportExport.ExportAsync(filters).Wait();
                        return null;
                    }))
                {
                    ww.Run();
                }
                IsExportStarted = false;
            }
            catch (Exception exc)
            {
                IsExportStarted = false;
                PlateRecognitionCommon.Logger.LogException(exc, "Ошибка при экспорте отчета автономеров {5C452AAF-428C-4A74-99A7-7BBF2D1D1B10}");
            }
        }

        private async Task<CarReportSearchOptions> GetSearchOptions()
        {
            var channelsFilter = CarReportSettings.GrubChannels();

            var rawQueryOptions = await _carReportSettingsVm.GetQueryOptions();

            // With the time filter off the range runs from DateTime.MinValue to the current UTC
            // time; with it on, local start and end are converted to UTC, e.g. 12:00 and 14:00 at
            // UTC+3 become 09:00 and 11:00 UTC. Only the car report event id is selected.
            var logEventsSearchParams = new Gardalor.Archiving.UnifiedLogEventsSearchParams(
                channelsFilter,
                Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateNothing(),
                Gardalor.SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid>() { CarReportArchiveProvider.EventId }),
                _carReportSettingsVm.IsUseTimeFilter
                    ? _carReportSettingsVm.FilterDateTimeLocalStart.ToUniversalTime()
                    : DateTime.MinValue,
                _carReportSettingsVm.IsUseTimeFilter
                    ? _carReportSettingsVm.FilterDateTimeLocalEnd.ToUniversalTime()
                    : DateTime.UtcNow,
                Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventInitiatorTypes>.CreateNothing(),
                Gardalor.SelectedItems<Guid>.CreateNothing(),
                _carReportSettingsVm.FilterIsUseBackwardOrder);

            var filters = new CarReportSearchOptions(rawQueryOptions, logEventsSearchParams);
            return filters;
        }

        public void Initialize(ICarContext carContext)
        {
            _carContext = carContext;
            _carReportSettingsVm.Initialize(carContext);
            CarReportSettings.InitializeChannelTree(carContext);


            var archiveReader = carContext.PluginToolSet.ArchiveEventsReader;
            this._reportExport = new ReportExport(carContext, archiveReader);

            ResetFilters();
        }

        public void ResetFilters()
        {
            // Defaults to the last two hours ending now, e.g. at 14:00 the range is 12:00 to
            // 14:00; the channel tree is rebuilt from the stored context.
            _carReportSettingsVm.IsUseTimeFilter = true;
            _carReportSettingsVm.FilterDateTimeLocalEnd = DateTime.Now;
            _carReportSettingsVm.FilterDateTimeLocalStart = DateTime.Now.AddHours(-2);
            CarReportSettings.InitializeChannelTree(_carContext);
        }

        #endregion
    }
}
