namespace Gardalor.ClientServer
{
    /// <summary>The request processors' log of what clients asked for.</summary>
    internal static class Log
    {
        public static void Info(string format, string[] args)
        {
            LoggerFactory.GetLogger("ClientServer").LogInfo(string.Format(format, args));
        }
    }
}
