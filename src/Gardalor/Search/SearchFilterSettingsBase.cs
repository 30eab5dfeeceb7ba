namespace Gardalor.Search
{
    /// <summary>
    /// The criteria of one unified search filter (091's AutoSearchFilterSettingsBase): whether any is set, whether they
    /// are complete, how they compare with another filter's, and their reset.
    /// </summary>
    public abstract class SearchFilterSettingsBase
    {
        public abstract bool IsActive { get; }

        public abstract bool IsReady { get; }

        public abstract bool NotEquals(SearchFilterSettingsBase otherSettings);

        public abstract void Deactivate();
    }
}
