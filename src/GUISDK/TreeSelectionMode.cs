namespace GUISDK
{
    /// <summary>How an ExtendedTree's nodes are picked (009's QueueCounterReportSettings.xaml).</summary>
    public enum TreeSelectionMode
    {
        /// <summary>Any number of nodes, of any level, checked at once.</summary>
        MultipleAny
    }
}
