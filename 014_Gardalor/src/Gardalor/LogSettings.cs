namespace Gardalor
{
    /// <summary>
    /// Run-time switches of the server's logging and timing: trace logging and the accelerated mode (every
    /// licence timer period shortened) are set from marker files at each start; detailed logging of the
    /// licence checks stays off unless set.
    /// </summary>
    public static class LogSettings
    {
        public static bool DetailedLogging;

        public static bool IsTraceEnabled;

        public static bool IsAcceleratedMode;
    }
}
