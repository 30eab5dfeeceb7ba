/*
 * Abstract base for the face-recognition reports, built on BasePluginReport with
 * FaceReportSearchOptions as the search state. It redeclares the base hooks as abstract, so each
 * concrete report must supply its plugin id, its settings and presentation controls, input
 * validation, state creation and the background build. The capability flags default to
 * unavailable, except temperature and the single database cache, which default to true; concrete
 * reports override the ones they support.
 */
using System;
using Gardalor;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using FaceRecognition.Common;
using FaceRecognition.Settings;
using GUISDK;
using GUISDK.Reports;
using ReportStrings = Localization.Strings.FaceRecognitionPlugin.Reports;

namespace FaceRecognition.Client.Report
{
    internal abstract class FacePluginReport : BasePluginReport<FaceReportSearchOptions>
    {
        public override abstract Guid PluginId { get; }
        public override abstract object GetSettingsControl();

        public override abstract object GetPresentationControl();

        public override abstract void Initialize(
            IPluginClientToolSet pluginClientReportSettings,
            IPluginReportSettings pluginReportSettings,
            IFullScreenController fullScreenController);

        protected override abstract bool IsInvalidInputParams(out ReportBuildingException exception);

        protected override abstract FaceReportSearchOptions CreateReportState();

        protected override abstract void BuildReportInBackgroundThread(
            FaceReportSearchOptions pluginFaceReportState,
            IReportBuildingContext reportBuildingContext);


        internal virtual bool IsArchiveSearchAvailable => false;

        internal virtual bool IsFaceRecognitionAvailable => false;

        internal virtual bool IsAccuracyAvailable => false;

        internal virtual bool IsGenderAvailable => false;

        internal virtual bool IsAgeAvailable => false;

        internal virtual bool IsTemperatureAvailable => true;

        internal virtual bool IsEmotionAvailable => false;

        /// <summary>
        /// Unlike the availability flags above, this is on unless a report turns it off.
        /// </summary>
        internal virtual bool NeedUseOneDatabaseCache => true;
    }
}
