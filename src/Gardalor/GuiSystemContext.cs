using Gardalor.Config;
using Gardalor.Configurator;
using Gate.VideoBridge.Common;

namespace Gardalor
{
    /// <summary>
    /// The user signed in to this program's GUI (051's SyncThread sets it after loading the configuration): the
    /// configuration's user the credentials name, kept as Authorizator.CurrentUser; null when none matches.
    /// </summary>
    internal static class GuiSystemContext
    {
        public static User CurrentUser => Authorizator.CurrentUser;

        public static void SetCurrentUser(UserCredentials credentials)
        {
            CommonConfig config = ClientConfigHolder.ClientCmnConfig;
            Authorizator.CurrentUser = config == null ? null : config.GetAuthorizedUser(credentials.ClientCredentials);
        }
    }
}
