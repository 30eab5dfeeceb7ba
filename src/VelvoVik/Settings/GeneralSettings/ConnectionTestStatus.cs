/*
 * Lists the results a connection test can report: not yet tested, success, or a network, timeout,
 * authorization or unknown failure, each with a Description key.
 */
using System.ComponentModel;

namespace VelvoVik.Settings.GeneralSettings
{
    internal enum ConnectionTestStatus
    {
        /// <summary>
        /// As the first member, NotTested is 0, so a field of this type that was never set reads as
        /// NotTested.
        /// </summary>
        [Description("Plugins.Integration.Zalleren.Settings.NotTested")]
        NotTested,
        [Description("Plugins.Integration.Zalleren.Settings.TestSuccessful")]
        TestSuccessful,
        [Description("Plugins.Integration.Zalleren.Settings.NetworkError")]
        NetworkError,
        [Description("Plugins.Integration.Zalleren.Settings.Timeout")]
        Timeout,
        [Description("Plugins.Integration.Zalleren.Settings.Unauthorized")]
        Unauthorized,
        [Description("Plugins.Integration.Zalleren.Settings.UnknownError")]
        UnknownError        
    }
}
