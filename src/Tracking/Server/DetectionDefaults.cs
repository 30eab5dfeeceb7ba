namespace Tracking.Server
{
    /// <summary>
    /// Shared fallback values for the interval and margin used by zone detectors.
    /// </summary>
    internal static class DetectionDefaults
    {
        /// <summary>
        /// Время до следующей проверки
        /// </summary>
        public const double DefaultEventInterval = 33;
        /// <summary>
        /// Время до следущей пересылки события
        /// </summary>
        public const double DefaultEventMargin = 10;
    }
}
