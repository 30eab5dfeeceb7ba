using System;

namespace GUISDK.Helpers
{
    /// <summary>String helpers the settings' connection tests use on error texts.</summary>
    public static class StringExtensions
    {
        public static bool ContainsInvariantIgnoreCase(this string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
