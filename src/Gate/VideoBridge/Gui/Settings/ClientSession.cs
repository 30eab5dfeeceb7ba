using System;
using Gardalor;
using Gardalor.ClientServer;

namespace Gate.VideoBridge.Gui.Settings
{
    /// <summary>
    /// This client's user session with the server a request goes to (051's connection page reads its user for the
    /// product type check; 097's global ClientSession is a decoding-server command, and Gardalor.ClientServer.ClientSession a
    /// namespace, so it stands in the page's namespace): the credentials the client signed in with (AuthInfo.GetCurrent), none before that.
    /// </summary>
    public class ClientSession : IDisposable
    {
        public ClientSession(ServerRequest request)
        {
            AuthInfo authInfo = AuthInfo.GetCurrent();
            UserName = authInfo?.UserName;
            EncryptedUserPassword = authInfo?.Password;
        }

        public string UserName { get; private set; }

        public string EncryptedUserPassword { get; private set; }

        public void Dispose()
        {
        }
    }
}
