namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>The event tree's branches (localization keys) that event types name in their EventTreePath.</summary>
    internal static class EventTree
    {
        public const string Integrations = "EventTree.Integrations";
    }
}
