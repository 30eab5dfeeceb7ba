namespace Gardalor
{
    /// <summary>
    /// The client's video system (decoding and rendering of the viewers; plain stand-in, as the viewers of this folder):
    /// made by ClientSystemContextFactory's builder and initialized once by 051's SyncThread.
    /// </summary>
    public class ClientWindowsVideoSystemContext
    {
        /// <summary>Nothing to set up: no decoding or rendering here.</summary>
        public void Initialize()
        {
        }
    }

    /// <summary>Builds a client video system context (ClientSystemContextFactory.CreateBuilder).</summary>
    public class ClientSystemContextBuilder
    {
        public ClientWindowsVideoSystemContext Build()
        {
            return new ClientWindowsVideoSystemContext();
        }
    }

    /// <summary>The one factory of the client's video system contexts.</summary>
    public class ClientSystemContextFactory
    {
        private static readonly ClientSystemContextFactory Instance = new ClientSystemContextFactory();

        public static ClientSystemContextFactory GetInstance()
        {
            return Instance;
        }

        public ClientSystemContextBuilder CreateBuilder()
        {
            return new ClientSystemContextBuilder();
        }
    }
}
