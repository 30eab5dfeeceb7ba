namespace Gardalor.Archiving
{
    /// <summary>What an archived channel records: its main stream, a reserve or sub stream, a copy, or other.</summary>
    public enum ArchiveChannelType
    {
        Unknown,
        Main,
        Reserve,
        Sd,
        Dubl,
        Video,
        Other,
        ReservedForFuture,
        MAX_QUALITY_VIDEO,
        OPERATIONAL_VIDEO,
        COMMON_VIDEO,
        AUDIO,
        /// <summary>Every kind of channel (088's cross-camera step processor asks the archive info for all).</summary>
        All,
    }
}
