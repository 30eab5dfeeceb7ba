/*
 * Plate-recognition report plugin built on BasePluginReport. Initialize checks and stores its
 * inputs, then creates a car context and the settings control. The overrides below check whether
 * the settings are ready and turn them into CarReportSearchOptions: the chosen channels, the time
 * range and the database/server query pairs. The build step passes that state to the presentation
 * control, which runs the search.
 */
using AutoVPRSPlugin;
using GUISDK.Reports;
using Gardalor.GUI.Reports;
using Gardalor.GUI;
using Gardalor;
using PlateRecognition.Client.Common;
using System;
using System.Windows.Threading;
using GUISDK.Controls;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Report
{
    [ReportLocalizedName("AutoVPRSPlugin.Header")]
    [ReportAttachToPlugin("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
    internal partial class LannoNialCarReport : BasePluginReport<CarReportSearchOptions>
    {
        private CarReportSettings _carReportSettings;
        private CarReportSettingsVm _carReportSettingsVm;
        private CarReportPresentation _carReportPresentation;
        private ICarContext _carContext;
        private IPluginClientToolSet _pluginToolSet;
        private CarPluginReportSettings _carPluginReportSettings;
        private IFullScreenController _reportFullScreenController; 

        /// <summary>
        /// Same plugin id as in the ReportAttachToPlugin attribute and in the CarContext.Create
        /// call in Initialize; all three must match.
        /// </summary>
        public override Guid PluginId => Guid.Parse("5E779E1C-6AC9-4561-A004-1F4B11760B31");

        public override string ButtonReportText => Localization.Strings.AutoVPRSPlugin.Reports.CarReportButton;

        public override object GetSettingsControl() => _carReportSettings;

        public override object GetPresentationControl() => _carReportPresentation;

        public override bool IsAutoBuildReportAtStartup => true;

        public override bool IsReportContentScrollDisabled => true;

        /// <summary>
        /// A null tool set or null settings throw. Settings of any type other than
        /// CarPluginReportSettings leave _carPluginReportSettings null through the as cast. The
        /// context is created with an empty channel id rather than for one camera.
        /// </summary>
        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings, IFullScreenController reportFullScreenController)
        {
            if (pluginToolSet == null)
                throw new ArgumentNullException(nameof(pluginToolSet));
            if (pluginReportSettings == null)
                throw new ArgumentNullException(nameof(pluginReportSettings));
            _pluginToolSet = pluginToolSet;
            _carPluginReportSettings = pluginReportSettings as CarPluginReportSettings;
            _reportFullScreenController = reportFullScreenController;
            _carContext = CarContext.Create(pluginToolSet, Guid.Empty, Guid.Parse("5E779E1C-6AC9-4561-A004-1F4B11760B31"));
            CreateSettingsReport();
        }

        /// <summary>
        /// Inverts IsSearchReady, which also fills in the exception that describes what is not
        /// ready.
        /// </summary>
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            return !_carReportSettings.IsSearchReady(out exception);
        }

        /// <summary>
        /// Reads the chosen channels and the time filter from the settings and packs them, together
        /// with the database/server query pairs, into the state that the archive provider uses.
        /// </summary>
        protected override CarReportSearchOptions CreateReportState()
        {
            var channelIds = _carReportSettings.GrubChannels();
            
            //получим уникальные пары бд+сервер, которые осталить в отчете
            var queryOptionsList = new System.Collections.Generic.List<Gardalor.Archiving.RawQueryOptions>();
            // GetQueryOptions runs on a pool thread and the calling thread blocks on it with Wait,
            // so its awaited parts do not need to resume on the calling thread while that thread
            // waits.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    queryOptionsList = _carReportSettingsVm.GetQueryOptions().Result;
                }
                catch (Exception exception)
                {
                    PlateRecognitionCommon.Logger.LogException(exception, "CreateReportState");
                    // On failure a single default RawQueryOptions is used, so the provider still
                    // makes one query instead of none.
                    queryOptionsList = new System.Collections.Generic.List<Gardalor.Archiving.RawQueryOptions>{ new Gardalor.Archiving.RawQueryOptions() };
                }
                    
            }).Wait();


            // ищем все типы композитных событий, за одним запросом
            var selectedChannels = channelIds;

            // Only events with CarReportArchiveProvider.EventId are requested; categories and
            // initiators are both selected as nothing. Without the time filter, the range runs
            // from DateTime.MinValue to the current UTC time; with it, the local start and end are
            // converted to UTC.
            var searchOptions = new Gardalor.Archiving.UnifiedLogEventsSearchParams(
                selectedChannels,
                Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateNothing(),
                Gardalor.SelectedItemsStrict<Guid>.CreateStrictSelective(new System.Collections.Generic.List<Guid>
                    { CarReportArchiveProvider.EventId }),
                _carReportSettingsVm.IsUseTimeFilter ? _carReportSettingsVm.FilterDateTimeLocalStart.ToUniversalTime() : DateTime.MinValue,
                _carReportSettingsVm.IsUseTimeFilter ? _carReportSettingsVm.FilterDateTimeLocalEnd.ToUniversalTime() : DateTime.UtcNow,
                Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventInitiatorTypes>.CreateNothing(),
                Gardalor.SelectedItems<Guid>.CreateNothing(),
                _carReportSettingsVm.FilterIsUseBackwardOrder);

            return new CarReportSearchOptions(queryOptionsList, searchOptions);

        }

        /// <summary>
        /// Only hands the state to the presentation control's StartSearch; the search itself runs
        /// there.
        /// </summary>
        protected override void BuildReportInBackgroundThread(CarReportSearchOptions pluginCarReportState, IReportBuildingContext reportBuildingContext)
        {
            _carReportPresentation.StartSearch(pluginCarReportState);
        }

        /// <summary>
        /// Rebuilds the car context for the database currently selected in the settings, recreates
        /// the settings, and then reports the change.
        /// </summary>
        private void Reinitialize()
        {
            _carContext = CarContext.Create(_carReportSettingsVm.CurrentDatabase, _pluginToolSet);
            CreateSettingsReport();
            RaiseSettingsChanged();
        }

    }
}
