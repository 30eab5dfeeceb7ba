/*
 * Lists the states a connection test can report, from untested through success, failures, loading
 * and connected. Each member carries a Description attribute holding a dotted key string under
 * Plugins.Integration.Orion.Settings.
 */
using System.ComponentModel;

namespace OrionPlugin.GUI
{
    enum ConnectionTestStatus
    {
        /// <summary>
        /// NotTested is first, so it has value 0 and is the enum's default value, for example in a
        /// new field.
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.NotTested")]
        NotTested,

        [Description("Plugins.Integration.Orion.Settings.TestSuccessful")]
        TestSuccessful,

        [Description("Plugins.Integration.Orion.Settings.TestFailure")]
        TestFailure,

        [Description("Plugins.Integration.Orion.Settings.WrongAuth")]
        WrongAuth,

        [Description("Plugins.Integration.Orion.Settings.DevicesLoading")]
        DevicesLoading,

        [Description("Plugins.Integration.Orion.Settings.IntegrModuleDisabled")]
        IntegrModuleDisabled,

        [Description("Plugins.Integration.Orion.Settings.RemotePcDisabled")]
        RemotePcDisabled,

        [Description("Plugins.Integration.Orion.Settings.NetworkError")]
        NetworkError,

        [Description("Plugins.Integration.Orion.Settings.WrongProtocol")]
        WrongProtocol,

        [Description("Plugins.Integration.Orion.Settings.Connected")]
        Connected
    }
}
