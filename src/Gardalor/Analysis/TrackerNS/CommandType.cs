namespace Gardalor.Analysis.TrackerNS
{
    /// <summary>What a client's command (Tracking.Common.Command) asks of a tracker analyst: its channel's or its general settings.</summary>
    public enum CommandType
    {
        GetSettings,
        GetGenSettings,
        Cs = GetSettings,
        Gs = GetGenSettings,
        GetChannelSettings = GetSettings
    }
}
