using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor
{
    /// <summary>
    /// What the client hands a plug-in's client side (visualizers, reports, settings controls):
    /// the archive's events, the names of event types and the user's rights.
    /// </summary>
    public interface IPluginClientToolSet
    {
        IArchiveEventsReader ArchiveEventsReader { get; }

        IToStringConverter ToStringConverter { get; }

        bool CanUseDatabase { get; }

        bool CanUseReports { get; }

        bool CanAccessEditingAnalystPluginsInClient { get; }
    }
}
