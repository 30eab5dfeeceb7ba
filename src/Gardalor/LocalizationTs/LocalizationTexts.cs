namespace Gardalor.LocalizationTs
{
    /// <summary>
    /// The server's log texts of its release steps (ServerHost.ReinitChannels), under their own names as the
    /// server's other log texts are (Wmsg).
    /// </summary>
    internal static class LocalizationTexts
    {
        internal const string Server_Release_PreventRunningCameras = "Server_Release_PreventRunningCameras";
        internal const string Error_Release_Release = "Error_Release_Release";
    }
}
