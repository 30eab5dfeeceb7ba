namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// The priorities an archive mark may have (the mark editor's Zero, Low, Medium, High and Critical, in that order).
    /// </summary>
    public enum ArchiveMarkPriority
    {
        Zero = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 4,
    }

    /// <summary>
    /// The category a mark goes in when its category is not in the configuration: a category of no name.
    /// </summary>
    public static class ArchiveMarkCategoryProvider
    {
        public static Gardalor.Config.ArchiveMarkCategory GetDefaultArchiveMarkCategory()
        {
            return new Gardalor.Config.ArchiveMarkCategory { Id = System.Guid.Empty, Name = string.Empty };
        }
    }
}
