/*
 * Plugs the car report into the host's report framework. It supplies the settings and presentation
 * controls, checks the input through the settings, and turns the settings into search options for
 * the presentation's search. Initialize must run before any of these; it checks the tool set and
 * settings, creates the car context for the plugin id and builds the settings. Reinitialize
 * replaces the context with one for the currently selected database, rebuilds the settings and
 * raises the settings-changed notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using GUISDK.Reports;
using Strings = Localization.Strings;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Report
{
    [ReportLocalizedName("AutoVPRSPlugin.Header")]
    [ReportAttachToPlugin("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
    partial class VitCarReport : BasePluginReport<CarReportSearchOptions>
    {
        private CarReportSettings _carReportSettings;
        private CarReportSettingsVm _carReportSettingsVm;
        private CarReportPresentation _carReportPresentation;

        private ICarContext _carContext;
        private IPluginReportSettings _pluginReportSettings;
        private IFullScreenController _reportFullScreenController;

        private IPluginClientToolSet _pluginToolSet;

        /// <summary>
        /// Same value as the attachment attribute and the id passed to CarContext.Create in
        /// Initialize.
        /// </summary>
        public override Guid PluginId => Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9");
        public override string ButtonReportText => Strings.AutoVPRSPlugin.Reports.CarReportButton;

        public override object GetSettingsControl()
        {
            return _carReportSettings;
        }

        public override object GetPresentationControl()
        {
            return _carReportPresentation;
        }

        public override bool IsAutoBuildReportAtStartup => true;
        public override bool IsReportContentScrollDisabled => true;

        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController)
        {
            // Only the tool set and the report settings are checked; the full-screen controller
            // may be null.
            if (pluginToolSet == null)
            {
                throw new ArgumentNullException(nameof(pluginToolSet));
            }

            if (pluginReportSettings == null)
            {
                throw new ArgumentNullException(nameof(pluginReportSettings));
            }

            _pluginToolSet = pluginToolSet;
            _pluginReportSettings = pluginReportSettings;
            _reportFullScreenController = reportFullScreenController;
            _carContext = CarContext.Create(pluginToolSet, Guid.Empty, Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9"));
            CreateSettingsReport();
        }

        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // The settings decide readiness and fill the exception that describes the invalid
            // input.
            return !_carReportSettings.IsSearchReady(out exception);
        }

        protected override CarReportSearchOptions CreateReportState()
        {
            var selectedChannels = _carReportSettings.GrubChannels();
            List<RawQueryOptions> rawQueryOptions = null;
            // GetQueryOptions runs on a thread-pool thread, so its continuations do not need the
            // calling thread, which Wait blocks until the fetch ends.
            Task.Run(() =>
            {
                try
                {
                    rawQueryOptions = _carReportSettingsVm.GetQueryOptions().Result;
                }
                catch (Exception exception)
                {
                    PlateRecognitionCommon.Logger.LogException(exception,nameof(CreateReportState));
                    // If the fetch fails, a single default options object is used, so the report
                    // can still be built.
                    rawQueryOptions = new List<RawQueryOptions>() {new RawQueryOptions()};
                }
            }).Wait();

            // Without the time filter, the range runs from DateTime.MinValue to the current UTC
            // time; with it, the local start and end are converted to UTC. Only the car report
            // event id is selected, and the other selections are empty.
            var unifiedLogEventsSearchParams = new UnifiedLogEventsSearchParams(
                selectedChannels,
                SelectedItems<EventCategories>.CreateNothing(),
                SelectedItemsStrict<Guid>
                    .CreateStrictSelective(new List<Guid>() {CarReportArchiveProvider.EventId}),
                _carReportSettingsVm.IsUseTimeFilter ? _carReportSettingsVm.FilterDateTimeLocalStart.ToUniversalTime() : DateTime.MinValue,
                _carReportSettingsVm.IsUseTimeFilter ? _carReportSettingsVm.FilterDateTimeLocalEnd.ToUniversalTime() : DateTime.UtcNow,
                SelectedItems<EventInitiatorTypes>.CreateNothing(),
                SelectedItems<Guid>.CreateNothing(),
                _carReportSettingsVm.FilterIsUseBackwardOrder);
            return new CarReportSearchOptions(rawQueryOptions,  unifiedLogEventsSearchParams);
        }

        protected override void BuildReportInBackgroundThread(CarReportSearchOptions pluginCarReportState,
            IReportBuildingContext reportBuildingContext)
        {
            // The search options built by CreateReportState go straight to the presentation
            // control, which runs the search.
            _carReportPresentation.StartSearch(pluginCarReportState);
        }

        private void Reinitialize()
        {
            // Unlike Initialize, the context is built for the database currently selected in the
            // settings.
            _carContext = CarContext.Create(_carReportSettingsVm.CurrentDatabase, _pluginToolSet);
            CreateSettingsReport();
            RaiseSettingsChanged();
        }
    }
}
