namespace Localization.Strings
{
    // The string 091's unified search filter names (AutoSearchFilterBase.Name): a key of the same form as the class's others.
    public static partial class AutoVPRSPlugin
    {
        public static partial class ArchiveSearch
        {
            public static string SearchFilterName { get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.ArchiveSearch.SearchFilterName"); } }
        }
    }
}
