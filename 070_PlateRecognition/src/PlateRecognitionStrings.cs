namespace Localization.Strings
{
    /// <summary>The texts the plate recognition plug-ins read that no other strings class holds (keys by their path).</summary>
    public static partial class AutoVPRSPlugin
    {
        public static partial class PlateEvent
        {
            public static string UnrecognizedPlateText
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.PlateEvent.UnrecognizedPlateText"); }
            }
        }
    }
}
