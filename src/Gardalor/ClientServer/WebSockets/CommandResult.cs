using System.Threading.Tasks;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// A web-socket command processor as the connection uses it: set going once, given each command of its
    /// type as the client's JSON text, released when the connection closes.
    /// </summary>
    public interface CommandResult
    {
        void Initialize();

        Task ProcessCommandAsync(string commandJson);

        Task ReleaseAsync();
    }
}
