using System;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// Makes the processor of a command for a web-socket connection.
    /// </summary>
    public interface ICommandProcessorsFactory : IDisposable
    {
        ICommandProcessorsFactory WebSocketCommandProcessorsFactory();

        CommandResult CreateCommandProcessor(CommandType commandType, ConnectionController connectionController);
    }
}
