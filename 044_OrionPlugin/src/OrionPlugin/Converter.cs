namespace OrionPlugin
{
    /// <summary>The event description's yes/no texts of a flag (OrionClientFactory.ToLocalizedText).</summary>
    internal static class Converter
    {
        public static string BoolToYesNo(bool value) => value.ToLocalizedText();
    }
}
