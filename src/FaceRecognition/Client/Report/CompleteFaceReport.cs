/*
 * Complete face report: it builds a FaceReportSettings control, a FaceReportPresentationVm view
 * model and a FaceReportPresentation view over one face context and wires their events together.
 * Initialize creates the context and calls CreateSettingsReport. The host then checks input
 * through IsInvalidInputParams, takes search options from CreateReportState and runs
 * BuildReportInBackgroundThread, which hands the search to the view model. Progress and results
 * flow back from the view model to the base class Raise methods and to the list view. When the
 * settings raise ReportUpdating, Reinitialize replaces the context with one for the chosen
 * database and rebuilds all three objects.
 */
namespace FaceRecognition.Client.Report
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    using Gardalor;
    using Gardalor.GUI;
    using Gardalor.GUI.Reports;

    using FaceRecognition.Client.Common;
    using FaceRecognition.Events;

    using GUISDK.Reports;

    /// <summary>
    /// Отчет по лицам
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    [ReportAttachToPlugin("F5F3730A-715B-402D-A660-EAAE2832A613")]
    [ReportLocalizedName("FaceRecognitionPlugin.Reports.TitleComplete")]
    internal class CompleteFaceReport : FacePluginReport
    {
        /// <summary>
        /// Settings, view model and view are recreated together by each CreateSettingsReport call
        /// and stay null until Initialize runs.
        /// </summary>
        private FaceReportSettings _faceReportSettings;
        private FaceReportPresentationVm _reportVm;
        private FaceReportPresentation _presentation;

        /// <summary>
        /// Null when the settings passed to Initialize are not FacePluginReportSettings;
        /// CreateSettingsReport then uses no required face and keeps the default list selection.
        /// </summary>
        private FacePluginReportSettings _faceReportPluginSettings;

        private IFullScreenController _reportFullScreenController;

        /// <summary>
        /// Created with the complete analyst id in Initialize and replaced by Reinitialize; the
        /// settings and view model built afterwards are bound to whichever context is current at
        /// that moment.
        /// </summary>
        private IFaceContext _faceContext;

        private IPluginClientToolSet _pluginToolSet;

        /// <summary>
        /// Relays a photo chosen in the view model to the current settings control;
        /// CreateSettingsReport moves this subscription from the old settings instance to the new
        /// one.
        /// </summary>
        public event SetFaceForArchiveSearchHandler SetFaceForArchiveSearchComplete;

        /// <inheritdoc/>
        public override Guid PluginId => Guid.Parse("F5F3730A-715B-402D-A660-EAAE2832A613");

        /// <inheritdoc/>
        public override string ButtonReportText => Localization.Strings.AutoVPRSPlugin.Reports.CarReportButton;

        /// <inheritdoc/>
        public override object GetSettingsControl()
        {
            // Returns the instance from the latest rebuild, so after Reinitialize the host gets a
            // new object here and from GetPresentationControl.
            return this._faceReportSettings;
        }

        /// <inheritdoc/>
        public override object GetPresentationControl()
        {
            return this._presentation;
        }

        /// <inheritdoc/>
        public override bool IsAutoBuildReportAtStartup => true;

        /// <inheritdoc />
        public override bool IsReportContentScrollDisabled => true;

        /// <inheritdoc />
        internal override bool IsArchiveSearchAvailable => true;

        /// <inheritdoc />
        internal override bool IsFaceRecognitionAvailable => true;

        /// <inheritdoc />
        internal override bool IsAccuracyAvailable => true;

        /// <inheritdoc />
        internal override bool IsGenderAvailable => true;

        /// <inheritdoc />
        internal override bool IsAgeAvailable => true;

        /// <inheritdoc />
        internal override bool IsEmotionAvailable => true;

        /// <inheritdoc />
        internal override bool NeedUseOneDatabaseCache => false;

        /// <inheritdoc/>
        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings, IFullScreenController reportFullScreenController)
        {
            // Both arguments are required and null throws FaceException;
            // reportFullScreenController is stored without a check and passed on to the view
            // model.
            if (pluginToolSet == null)
            {
                throw new FaceException("pluginToolSet is null");
            }

            if (pluginReportSettings == null)
            {
                throw new FaceException("pluginReportSettings is null");
            }

            this._reportFullScreenController = reportFullScreenController;

            // The as cast yields null for any other settings type instead of throwing.
            this._faceReportPluginSettings = pluginReportSettings as FacePluginReportSettings;
            this._pluginToolSet = pluginToolSet;

            // The context must exist before CreateSettingsReport, which passes it to both the
            // settings control and the view model.
            this._faceContext = FaceContext.Create(ClientFaceUtils.CompleteAnalystId, pluginToolSet, Guid.Empty);

            this.CreateSettingsReport();
        }

        /// <summary>
        /// Устанавливает фото в архив лиц при выборе лица с фото анализа кадра.
        /// </summary>
        public void SetFaceForArchiveSearch(BitmapFrame originalFrame, FaceDetectedNotifyEvent faceEvent = null)
        {
            // With no subscriber the photo is dropped; normally the chain runs from the view
            // model's event through here to the settings control.
            this.SetFaceForArchiveSearchComplete?.Invoke(originalFrame, faceEvent);
        }

        /// <summary>
        /// Пользовательский метод для проверки входных массивов данных перед вызовом BuildReportInBackgroundThread
        /// </summary>
        /// <param name="exception">выходной параметр, требуемый не заполнять</param>
        /// <returns>корректные ли входные массивы</returns>
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // Inverted because the base asks whether input is invalid while the settings report
            // whether a search is ready; the settings fill the exception.
            return !this._faceReportSettings.IsSearchReady(out exception);
        }

        /// <summary>
        /// Создание состояния отчета плагина на основе настроек
        /// </summary>
        /// <returns>состояние отчета плагина</returns>
        protected override FaceReportSearchOptions CreateReportState()
        {
            return this._faceReportSettings.GetSearchOptions();
        }

        /// <summary>
        /// Построение отчета в фоновом потоке
        /// </summary>
        /// <param name="pluginFaceReportState">состояние отчета плагина</param>
        /// <param name="reportBuildingContext">контекст построения отчета</param>
        protected override void BuildReportInBackgroundThread(FaceReportSearchOptions pluginFaceReportState, IReportBuildingContext reportBuildingContext)
        {
            // Dispatcher.Invoke blocks until the UI thread has applied the sort order, so the view
            // is sorted before the view model starts the search on this background thread.
            // Searching from the beginning gives ascending order, otherwise descending.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this._presentation.SetSortDesc(!pluginFaceReportState.UnifiedLogEventsSearchParams.IsSearchFromBegin);
            });

            this._reportVm.StartSearch(pluginFaceReportState, reportBuildingContext);
        }

        private void CreateSettingsReport()
        {
            // Example: plugin settings with a non-empty RequiredFaceId give srcFaceId equal to it
            // and OnlyIdentified true; null plugin settings give Guid.Empty and OnlyIdentified
            // false.
            Guid srcFaceId = this._faceReportPluginSettings == null
                                 ? Guid.Empty
                                 : this._faceReportPluginSettings.RequiredFaceId;

            // Detaching from the previous settings keeps it from calling Reinitialize or receiving
            // photos after it is replaced.
            if (this._faceReportSettings != null)
            {
                this._faceReportSettings.ReportUpdating -= this.Reinitialize;
                this.SetFaceForArchiveSearchComplete -= this._faceReportSettings.SetFacePhotoForArchiveSearchComplete;
            }

            this._faceReportSettings = new FaceReportSettings()
            {
                IsSearchEnabled = this.IsArchiveSearchAvailable,
                IsDbSearchEnabled = this.IsFaceRecognitionAvailable,
                RequiredFaceId = srcFaceId,
                OnlyIdentified = srcFaceId != Guid.Empty,
            };
            // Initialize reads _faceContext, so Reinitialize must replace the context before
            // calling this method.
            this._faceReportSettings.Initialize(this._faceContext);

            this._faceReportSettings.ReportUpdating += this.Reinitialize;

            // Removing the old view model's handlers stops it from raising report completion,
            // ongoing state or progress after the rebuild.
            if (this._reportVm != null)
            {
                this._reportVm.SearchFinished -= this.RaiseSuccesCompletedSync;
                this._reportVm.SearchOngoing -= this.RaiseOngoingReportSync;
                this._reportVm.ProgressChanged -= this.RaiseProgressChangedSync;
                this._reportVm.SetFaceForArchiveSearchComplete -= this.SetFaceForArchiveSearch;
            }

            this._reportVm = new FaceReportPresentationVm(this, this._faceContext, this._reportFullScreenController, this._pluginToolSet);
            this._presentation = new FaceReportPresentation();
            this._presentation.ListView.SelectionChanged += this._reportVm.SelectionChanged;
            this._presentation.ListView.EndingRequest += this._reportVm.EndingRequest;

            // Restores the list selection index carried in the plugin settings.
            if (this._faceReportPluginSettings != null)
            {
                this._presentation.ListView.SelectedItemIndex = this._faceReportPluginSettings.SelectedFaceIndex;
            }

            this._reportVm.SearchFinished += this._presentation.ListView.SelectFirstItemOrByIndex;
            this._reportVm.SearchOngoing += this._presentation.ListView.OngoingRequest;
            this._reportVm.StopSearch += this._presentation.ListView.StopSearch;
            this._reportVm.StartSearchEvent += this._presentation.ListView.StartSearch;

            this._reportVm.MsgBoxParent = this._presentation;

            this._presentation.DataContext = this._reportVm;

            // These handlers forward the view model's search events to the base report, so the
            // host sees completion, ongoing state and progress.
            this._reportVm.SearchFinished += this.RaiseSuccesCompletedSync;
            this._reportVm.SearchOngoing += this.RaiseOngoingReportSync;
            this._reportVm.ProgressChanged += this.RaiseProgressChangedSync;
            this._reportVm.SetFaceForArchiveSearchComplete += this.SetFaceForArchiveSearch;
            this.SetFaceForArchiveSearchComplete += this._faceReportSettings.SetFacePhotoForArchiveSearchComplete;
        }

        /// <summary>
        /// Runs on ReportUpdating from the settings control: the new context is built from
        /// CurrentDatabase of the old settings, then everything is rebuilt around it.
        /// </summary>
        private void Reinitialize()
        {
            this._faceContext = FaceContext.Create(this._faceReportSettings.CurrentDatabase, this._pluginToolSet);

            this.CreateSettingsReport();

            // Set after the rebuild, so it overrides the value CreateSettingsReport derived from
            // the required face id.
            this._faceReportSettings.OnlyIdentified = true;

            // Notifies the host after GetSettingsControl and GetPresentationControl have started
            // returning new instances.
            this.RaiseSettingsChanged();
        }
    }
}
