using System.ComponentModel;

namespace GyrfalconPlugin
{
    /// <summary>
    /// Each Description holds a localization key for the text shown to the user.
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// The success
        /// </summary>
        [Description("Plugins.Integration.Gyrfalcon.Settings.ConnectionSuccess")]
        Success,
        /// <summary>
        /// The failed
        /// </summary>
        [Description("Plugins.Integration.Gyrfalcon.Settings.ConnectionFailed")]
        Failed,
        /// <summary>
        /// The unknow
        /// </summary>
        [Description("Plugins.Integration.Gyrfalcon.Settings.ConnectionUnknow")]
        Unknow,

        /// <summary>
        /// The authentication failed
        /// </summary>
        [Description("Plugins.Integration.Gyrfalcon.Settings.AuthenticationFailed")]
        AuthenticationFailed
    }
}
