using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A request that did not reach its server (no connection, or no answer in time).
    /// </summary>
    public class ServerConnectionException : Exception
    {
        public ServerConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
