/*
 * Declares a singleton, disposable service that turns a command type plus its connection
 * controller into a command result and offers an asynchronous shutdown.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.WebSockets;

[ServiceRegMode(ServiceRegModeAttribute.Mode.Singleton)]
internal interface ICommandProcessor : IService, IDisposable
{
    CommandResult ProcessCommand(CommandType commandType, ConnectionController controller);

    Task ShutdownAsync();
}
