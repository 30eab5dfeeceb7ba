/*
 * Lists the possible outcomes of a connection test, from not yet tested and in progress through
 * success to specific failures. Each member carries a Description attribute holding a localization
 * key for its display text.
 */
using System.ComponentModel;

namespace CalneTia.Settings.GeneralSettings
{
    /// <summary>
    /// Without explicit values, members are numbered from NotTested = 0 in declaration order, so
    /// reordering them changes those numbers.
    /// </summary>
    internal enum ConnectionTestStatus
    {
        [Description("Plugins.Integration.Biostar2.Settings.ConnectionTestStatus.NotTested")]
        NotTested,

        [Description("Plugins.Integration.Biostar2.Settings.ConnectionTestStatus.InProgress")]
        InProgress,

        [Description("Plugins.Integration.Biostar2.Settings.ConnectionTestStatus.TestSuccessful")]
        TestSuccessful,

        [Description("Plugins.Integration.Biostar2.Settings.ConnectionTestStatus.HttpUnauthorized")]
        HttpUnauthorized,

        [Description("Plugins.Integration.Biostar2.Settings.ConnectionTestStatus.NoConnection")]
        NoConnection,

        [Description("Plugins.Integration.Biostar2.Settings.ConnectionTestStatus.Timeout")]
        Timeout,

        [Description("Plugins.Integration.Biostar2.Settings.ConnectionTestStatus.UnknownError")]
        UnknownError
    }
}
