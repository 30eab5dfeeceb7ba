using System;

namespace Gardalor
{
    /// <summary>The analyst is a plug-in's own (the client lists it with the plug-ins' analysts).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginFlagAttribute : Attribute
    {
    }

    /// <summary>The analyst has settings common to all channels (PluginSettings.generalSettings) the client can edit.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginHasGeneralSettingsAttribute : Attribute
    {
    }
}

namespace Gardalor.Analysis
{
    /// <summary>
    /// An event of the channel's analyst that a video analytics server (ServerRole.Central) raised, sent back to the
    /// analyst on the channel's own server.
    /// </summary>
    public class ProcessEventFromVideoAnalyticsServerCommand
    {
        public ProcessEventFromVideoAnalyticsServerCommand(Gardalor.RealTimeFrameProviding.RawEvent rawEvent)
        {
            RawEvent = rawEvent;
        }

        public Gardalor.RealTimeFrameProviding.RawEvent RawEvent { get; private set; }
    }
}

namespace Tracking.Server.Utils
{
    /// <summary>Which way across a counting line is an entry: from its first side (EnterInside) or from its second.</summary>
    public enum RequestMode
    {
        EnterInside,
        EnterOutside
    }
}
