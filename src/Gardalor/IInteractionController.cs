using System;
using Gardalor.GUI;

namespace Gardalor
{
    /// <summary>
    /// What a plug-in's client side asks of the client's own screens (IPluginClientToolSet.InteractionController): the
    /// full-screen area of the viewer grid's cell, the archive export of a channel from a moment, and the reports window
    /// opened on a plug-in's report with its filter (091's catalogue and panel, 111's).
    /// </summary>
    public interface IInteractionController
    {
        IFullScreenController GridCellFullScreenController { get; }

        void ExportArchive(DateTime timeUtc, Guid channelId);

        void OpenReports(Guid reportId, Gardalor.GUI.Reports.IPluginReportSettings settings);
    }
}
