namespace Localization.Strings
{
    /// <summary>The texts the people counting plug-ins read that no other strings class holds (keys by their path).</summary>
    public static partial class AutoVPRSPlugin
    {
        public static partial class Archive
        {
            public static string ChannelName
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.Archive.ChannelName"); }
            }
        }
    }
}
