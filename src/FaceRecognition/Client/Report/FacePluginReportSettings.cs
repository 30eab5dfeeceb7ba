using System;
using Gardalor.GUI.Reports;

namespace FaceRecognition.Client.Report
{
    /// <summary>
    /// Passed to Initialize; only RequiredFaceId is read by VisitorFaceReport, and each constructor
    /// leaves the other property at its default.
    /// </summary>
    internal class FacePluginReportSettings : IPluginReportSettings
    {
        public FacePluginReportSettings(Guid requiredFaceId) => RequiredFaceId = requiredFaceId;
        public FacePluginReportSettings(int selectedFaceIndex) => SelectedFaceIndex = selectedFaceIndex;
        public Guid RequiredFaceId { get; }
        public int SelectedFaceIndex { get; }
    }
}
