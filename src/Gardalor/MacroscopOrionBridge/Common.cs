/*
 * Declares small shared types for the bridge: a parameterless callback, a time constant, and enums
 * for monitor layout, where a monitor is shown, and the stages a sync thread reports.
 */
using Gardalor.OrionCOMPacket;


namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// Делегат, который вызывается синхронизирующим потоком
    /// </summary>
    public delegate void CallbackDelegate();

    static class Common
    {
        /// <summary>
        /// Computed as 1000 ms × 60 s × 60 min, which gives 3,600,000 ms and fits easily in an int.
        /// </summary>
        public const int OneHourInMs = 1000 * 60 * 60;
    }

    public enum MonitorsLocationSettings
    {
        Cascade,
        Mosaic
    }
    public enum MonitorsShowType
    {
        InClient,
        InOwnWindow
    }

    public enum SyncThreadStatus
    {
        Initialization,
        GettingConfiguration,
        EstablishInfoChannels,
        WaitingForSettings,
        ConnectingToOrion,
        Active,
        OrionIsDown,
        Shutdowning,
        ConfigurationChanged
    }
}
