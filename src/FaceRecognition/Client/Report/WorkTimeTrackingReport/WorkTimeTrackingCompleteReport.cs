/*
 * Registers the inherited work-time tracking report for one plugin. The attribute and PluginId
 * carry the same GUID, and FacePluginId supplies the complete-analyst id from ClientFaceUtils.
 */
using System;
using Gardalor.GUI.Reports;
using FaceRecognition.Client.Common;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    [ReportAttachToPlugin("82DC8120-DFC9-4F21-A6B6-CC4033414A2C")]
    [ReportLocalizedName("FaceRecognitionPlugin.Reports.WorkTimeTrackingComplete")]
    internal class WorkTimeTrackingCompleteReport : WorkTimeTrackingReport
    {
        public override Guid PluginId => Guid.Parse("82DC8120-DFC9-4F21-A6B6-CC4033414A2C");
        public override Guid FacePluginId => ClientFaceUtils.CompleteAnalystId;
    }
}
