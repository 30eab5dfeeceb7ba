namespace GUISDK
{
    /// <summary>What an ExtendedTree lists (009's QueueCounterReportSettings.xaml).</summary>
    public enum ExtendedTreeMode
    {
        /// <summary>The configuration's groups and channels.</summary>
        Channels
    }
}
