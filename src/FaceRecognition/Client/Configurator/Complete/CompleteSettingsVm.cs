using System;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using GUISDK;
using FaceRecognition.Client.Common;
using FaceRecognition.Settings;
using GUISDK.Helpers;

namespace FaceRecognition.Client.Configurator.Complete
{
    /// <summary>
    /// Settings view model of the complete face recognition and of the visitor statistics (the same settings;
    /// the flag picks the analyst whose work time zones are edited).
    /// </summary>
    internal class CompleteSettingsVm : BaseViewModel
    {
        public CompleteSettingsVm(PluginSettings settings, ISettingsHost settingsHost, bool isVisitorStatistics)
        {
            var generalSettings = (GeneralSettings)settings.generalSettings ?? new GeneralSettings();
            // Settings left by the light module are carried over; none give the defaults.
            var channelSettings = settings.channelSpecificSettings is LightFaceChannelSettings light
                ? CompleteFaceChannelSettings.ConvertFromLightSettings(light)
                : (CompleteFaceChannelSettings)settings.channelSpecificSettings ?? CompleteFaceChannelSettings.GetDefaultSettings();

            MinObjectSize = channelSettings.MinObjectSize;
            MaxObjectSize = channelSettings.MaxObjectSize;
            DetectionZone = channelSettings.Zone;
            UnknownFaceThreshold = (int)Math.Round(channelSettings.UnknownFaceThreshold);
            MinTrajLengthForAnalysis = channelSettings.MinTrajLenForAnalyse;
            DetectorSenstivity = channelSettings.FaceDetectorSenstivity;
            TimeBetweenDetections = channelSettings.TimeBetweenDetections;
            DbId = channelSettings.DbId;
            RecognizeCoveredFaces = channelSettings.RecognizeCoveredFaces;
            RecognizeRotatedFaces = channelSettings.RecognizeRotatedFaces;
            _generalSettings = generalSettings;

            var description = settingsHost.GetChannelSettingsInfo().HostSettings;
            WorkTimeTrackingZonesSettingsVm = new WorkTimeTrackingZonesSettingsVm(generalSettings.WorkTimeZones, description,
                isVisitorStatistics ? ClientFaceUtils.VisitorStatisticsId : ClientFaceUtils.CompleteAnalystId);
        }

        private readonly GeneralSettings _generalSettings;

        public WorkTimeTrackingZonesSettingsVm WorkTimeTrackingZonesSettingsVm { get; }

        public Rect MinObjectSize { get => NotifyPropertyGet(() => MinObjectSize); set => NotifyPropertySet(() => MinObjectSize, value); }

        public Rect MaxObjectSize { get => NotifyPropertyGet(() => MaxObjectSize); set => NotifyPropertySet(() => MaxObjectSize, value); }

        public ZoneBase DetectionZone { get => NotifyPropertyGet(() => DetectionZone); set => NotifyPropertySet(() => DetectionZone, value); }

        public int UnknownFaceThreshold { get => NotifyPropertyGet(() => UnknownFaceThreshold); set => NotifyPropertySet(() => UnknownFaceThreshold, value); }

        public int MinTrajLengthForAnalysis { get => NotifyPropertyGet(() => MinTrajLengthForAnalysis); set => NotifyPropertySet(() => MinTrajLengthForAnalysis, value); }

        public FaceDetectorSenstivity DetectorSenstivity { get => NotifyPropertyGet(() => DetectorSenstivity); set => NotifyPropertySet(() => DetectorSenstivity, value); }

        public FaceTimePreset TimeBetweenDetections { get => NotifyPropertyGet(() => TimeBetweenDetections); set => NotifyPropertySet(() => TimeBetweenDetections, value); }

        public string DbId { get => NotifyPropertyGet(() => DbId); set => NotifyPropertySet(() => DbId, value); }

        public bool RecognizeCoveredFaces { get => NotifyPropertyGet(() => RecognizeCoveredFaces); set => NotifyPropertySet(() => RecognizeCoveredFaces, value); }

        public bool RecognizeRotatedFaces { get => NotifyPropertyGet(() => RecognizeRotatedFaces); set => NotifyPropertySet(() => RecognizeRotatedFaces, value); }

        /// <summary>The channel's settings as edited; the database settings as they came, with the edited work time zones.</summary>
        public PluginSettings GetSettings()
        {
            var channel = new CompleteFaceChannelSettings(MinObjectSize, MaxObjectSize, DetectionZone, UnknownFaceThreshold,
                MinTrajLengthForAnalysis, DetectorSenstivity, TimeBetweenDetections, DbId, RecognizeCoveredFaces, RecognizeRotatedFaces);
            var general = new GeneralSettings(_generalSettings) { WorkTimeZones = WorkTimeTrackingZonesSettingsVm.GetWorkTimeZones() };
            return new PluginSettings { generalSettings = general, channelSpecificSettings = channel };
        }
    }
}
