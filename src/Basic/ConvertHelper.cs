using System.Globalization;

namespace Basic
{
    /// <summary>
    /// Reads numbers out of protocol text (header values), with a value for text that is no number.
    /// </summary>
    public static class ConvertHelper
    {
        public static int StringToInt(string text, int defaultValue)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
