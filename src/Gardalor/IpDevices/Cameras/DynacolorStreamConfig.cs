namespace Gardalor.IpDevices.Cameras
{
    /// <summary>
    /// The player the camera streams are made for, chosen by name before a stream starts (VivotekRtpFramePlayer selects
    /// "RTPExPlayer"); nothing reads it back yet.
    /// </summary>
    public static class DynacolorStreamConfig
    {
        private static string _playerName;

        public static void SelectPlayer(string playerName)
        {
            _playerName = playerName;
        }
    }
}
