/*
 * Registers the visitor face report, builds its settings and presentation controls around one
 * shared face context, and connects the list view, the view model and the report base class
 * through events. Initialize must run before the report is used, since other members read the
 * fields it sets. Building a report validates the settings, takes a snapshot of the search options
 * from them and passes that snapshot to the view model's search. Photos picked for archive search
 * travel from the view model through this class back into the settings control.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.ImageProcessing;
using Gardalor.GUI.Reports;
using Gardalor.HttpDataTransfer;
using Gardalor.NewSdk;
using Gardalor.Server.ForensicEventsDataBase;
using Gardalor.Server.ForensicEventsDataBase.Helpers;
using FaceRecognition.Client.Common;
using FaceRecognition.Common;
using FaceRecognition.Common.Server.Requests;
using FaceRecognition.Common.Server.Responses;
using FaceRecognition.Events;
using GUISDK;
using GUISDK.Client.ListViewersHelpers.ListViewerDataProvider;
using GUISDK.Controls;
using GUISDK.Helpers;
using GUISDK.OverlayAdorners;
using GUISDK.Properties;
using GUISDK.Reports;
using Localization.Localizers;
using Localization.Strings;
using MyExtensions = GUISDK.MyExtensions;
using Strings = Localization.Strings;

namespace FaceRecognition.Client.Report
{
    [ReportLocalizedName("FaceRecognitionPlugin.Reports.TitleVisitors")]
    [ReportAttachToPlugin("BB3B38A2-22D4-41B1-A577-32F2CF109F2B")]
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Global")]
    internal class VisitorFaceReport : FacePluginReport
    {
        private FaceReportSettings _faceReportSettings;
        private FaceReportPresentationVm _reportVm;
        private FaceReportPresentation _presentation;
        private IPluginClientToolSet _pluginToolSet;
        public event SetFaceForArchiveSearchHandler SetFaceForArchiveSearchComplete;
        public override Guid PluginId => Guid.Parse("BB3B38A2-22D4-41B1-A577-32F2CF109F2B");

        public override string ButtonReportText => Strings.AutoVPRSPlugin.Reports.CarReportButton;

        public override object GetSettingsControl() => _faceReportSettings;

        public override object GetPresentationControl() => _presentation;

        public override bool IsAutoBuildReportAtStartup => true;

        public override bool IsReportContentScrollDisabled => true;

        internal override bool IsAccuracyAvailable => true;

        internal override bool IsGenderAvailable => true;

        internal override bool IsAgeAvailable => true;

        internal override bool IsEmotionAvailable => true;

        /// <summary>
        /// Both arguments are required, and a missing one throws FaceException before any field is
        /// set.
        /// </summary>
        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController)
        {
            if (pluginToolSet == null)
                throw new FaceException("pluginToolSet is null");
            if (pluginReportSettings == null)
                throw new FaceException("pluginReportSettings is null");

            _pluginToolSet = pluginToolSet;
            var faceContext = FaceContext.Create(ClientFaceUtils.VisitorStatisticsId, _pluginToolSet);
            // Settings of another type, or an empty required face, give Guid.Empty. Any other id
            // limits the report to identified faces.
            var requiredFaceId = (pluginReportSettings as FacePluginReportSettings)?.RequiredFaceId ?? Guid.Empty;
            _faceReportSettings = new FaceReportSettings
            {
                IsSearchEnabled = IsArchiveSearchAvailable,
                IsDbSearchEnabled = IsFaceRecognitionAvailable,
                RequiredFaceId = requiredFaceId,
                OnlyIdentified = requiredFaceId != Guid.Empty
            };
            _faceReportSettings.Initialize(faceContext);
            _reportVm = new FaceReportPresentationVm(this, faceContext, reportFullScreenController, pluginToolSet);
            _presentation = new FaceReportPresentation();
            // List view events drive the view model: selection feeds the context menu, and the end
            // of a request raises SearchFinished.
            _presentation.ListView.SelectionChanged += _reportVm.SelectionChanged;
            _presentation.ListView.EndingRequest += _reportVm.EndingRequest;
            // View model events drive the list back: stop, start, ongoing state and selecting an
            // item once the search finishes.
            _reportVm.SearchFinished += _presentation.ListView.SelectFirstItemOrByIndex;
            _reportVm.SearchOngoing += _presentation.ListView.OngoingRequest;
            _reportVm.StopSearch += _presentation.ListView.StopSearch;
            _reportVm.StartSearchEvent += _presentation.ListView.StartSearch;
            _reportVm.MsgBoxParent = _presentation;
            _presentation.DataContext = _reportVm;
            // The same view model events also report completion, ongoing state and progress to the
            // report base class.
            _reportVm.SearchFinished += RaiseSuccesCompletedSync;
            _reportVm.SearchOngoing += RaiseOngoingReportSync;
            _reportVm.ProgressChanged += RaiseProgressChangedSync;
            // The settings control is subscribed first, so a photo sent up from the view model
            // reaches it through SetFaceForArchiveSearch.
            SetFaceForArchiveSearchComplete += _faceReportSettings.SetFacePhotoForArchiveSearchComplete;
            _reportVm.SetFaceForArchiveSearchComplete += SetFaceForArchiveSearch;
        }

        public void SetFaceForArchiveSearch(BitmapFrame originalFrame, FaceDetectedNotifyEvent faceEvent = null)
        {
            SetFaceForArchiveSearchComplete?.Invoke(originalFrame, faceEvent);
        }

        /// <summary>
        /// True, with the settings' exception, when the settings are not ready to search.
        /// </summary>
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            return !_faceReportSettings.IsSearchReady(out exception);
        }

        protected override FaceReportSearchOptions CreateReportState()
        {
            return _faceReportSettings.GetSearchOptions();
        }

        /// <summary>
        /// The synchronous dispatcher call sets the list order before the search starts. The list
        /// sorts descending unless the search runs from the beginning of the range.
        /// </summary>
        protected override void BuildReportInBackgroundThread(FaceReportSearchOptions pluginFaceReportState,
            IReportBuildingContext reportBuildingContext)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _presentation.SetSortDesc(!pluginFaceReportState.UnifiedLogEventsSearchParams.IsSearchFromBegin);
            });
            _reportVm.StartSearch(pluginFaceReportState, reportBuildingContext);
        }
    }
}
