using System;
using System.Threading;
using Gardalor.Config;
using Gardalor.Configurator;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// The configuration the bridge's server gives the bridge's user (065's InfoChannel loads it, VideoServerBridge.GetConfigFromServer)
    /// and the info channels to the configuration's servers, which carry the channels' events (opened with the user's credentials).
    /// </summary>
    internal static class ClientContextWithSc
    {
        public static CommonConfig ClientCmnConfig
        {
            get { return InfoChannel.Config; }
        }

        public static void CheackIntervalForChangeServerWcfCall(AuthInfo authInfo)
        {
            InfoChannel.EstablishInfoChannels(authInfo, false);
        }
    }

    /// <summary>The user the bridge signs in as: the configuration's user the credentials name (Authorizator.CurrentUser), null when none matches.</summary>
    internal static class CurrentUserHandler
    {
        public static User CurrentUser
        {
            get { return Authorizator.CurrentUser; }
        }

        public static void SetCurrentUser(UserCredentials credentials)
        {
            CommonConfig config = ClientContextWithSc.ClientCmnConfig;
            Authorizator.CurrentUser = config == null ? null : config.GetAuthorizedUser(credentials.ClientCredentials);
        }
    }

    /// <summary>The program's API: the object that serves it (the sync thread).</summary>
    public interface Api
    {
    }

    /// <summary>Holds the object that serves the program's API.</summary>
    public static class ApiProvider
    {
        public static Api CurrentApi { get; private set; }

        public static void SetCurrentApi(Api api)
        {
            CurrentApi = api;
        }
    }

    /// <summary>Gives the client's context (one a program).</summary>
    public class ClientContextProvider
    {
        private static readonly ClientContextProvider Instance = new ClientContextProvider();

        private readonly CommonContextHolder _clientContext = new CommonContextHolder();

        public static ClientContextProvider GetClientContext()
        {
            return Instance;
        }

        public CommonContextHolder GetClientClientContext()
        {
            return _clientContext;
        }
    }

    /// <summary>Holds a client's common context.</summary>
    public class CommonContextHolder
    {
        private readonly CommonContext _context = new CommonContext();

        public CommonContext GetContext()
        {
            return _context;
        }
    }

    /// <summary>
    /// A client's common context: the synchronization context its handlers run on, taken when the context starts (the
    /// starting thread's, the UI's in the program; the thread pool's where the thread has none).
    /// </summary>
    public class CommonContext
    {
        private SynchronizationContext _synchronizationContext;

        public void StartCommonFilter()
        {
            if (_synchronizationContext == null)
                _synchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public SynchronizationContext GetCurrentSynchronizationContext()
        {
            return _synchronizationContext;
        }
    }
}
