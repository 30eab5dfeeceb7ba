/*
 * Service contract that runs a handshake over a socket and yields peer connection settings.
 */
using System.Net.Sockets;
using System.Threading.Tasks;
using Gardalor;

internal interface ISocketHandshaker : IService
{
    #region Public Methods and Operators

    Task<PeerConnectionSettings> PerformHandshake(Socket socket);

    #endregion
}
