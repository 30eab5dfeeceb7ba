/*
 * Lists the outcomes a connection test can report, each with a Description key.
 */
using System.ComponentModel;

namespace TelreVan.Settings.GeneralSettings
{
    internal enum ConnectionTestStatus
    {
        /// <summary>
        /// Only NotTested is numbered explicitly. The rest follow implicitly as 1 to 6, so
        /// inserting a member shifts every later value.
        /// </summary>
        [Description("Plugins.Integration.HoneywellProWatch.Settings.NotTested")]
        NotTested = 0,
        [Description("Plugins.Integration.HoneywellProWatch.Settings.TestSuccessful")]
        TestSuccessful,
        [Description("Plugins.Integration.HoneywellProWatch.Settings.NetworkError")]
        NetworkError,
        [Description("Plugins.Integration.HoneywellProWatch.Settings.Timeout")]
        Timeout,
        [Description("Plugins.Integration.HoneywellProWatch.Settings.WrongUserName")]
        WrongUserName,
        [Description("Plugins.Integration.HoneywellProWatch.Settings.WrongPassword")]
        WrongPassword,
        [Description("Plugins.Integration.HoneywellProWatch.Settings.UnknownError")]
        UnknownError
    }
}
