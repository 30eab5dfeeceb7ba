/*
 * Lists the outcomes of a connection attempt. Each non-zero member carries a Description attribute
 * holding a resource key, so a status can be turned into display text by reading that attribute.
 */
using RusGuard.Models;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MiteNo
{
    enum ConnectionStatus
    {
        [System.ComponentModel.Description("")]
        InitialUnknown = 0,

        [System.ComponentModel.Description("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.ConnectionOk")]
        Ok,

        [System.ComponentModel.Description("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.CantConnect")]
        CantConnect,

        [System.ComponentModel.Description("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.WrongCredentials")]
        WrongCredentials,

        [System.ComponentModel.Description("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.WrongProtocol")]
        WrongProtocol,

        [System.ComponentModel.Description("Plugins.Integration.RusGuard.Settings.GeneralSettingsTab.UnknownError")]
        UnknownError,
    }
}
