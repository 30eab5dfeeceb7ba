/*
 * Declares a singleton-registered service that executes typed command requests and has an
 * asynchronous initialization step.
 */
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using System;
using System.Threading.Tasks;

[ServiceRegMode(ServiceRegModeAttribute.Mode.Singleton)]
internal interface ICommandService : IService, IDisposable
{
    ICommandResult ExecuteCommand(CommandType commandType, ICommandRequest request);

    Task InitializeAsync();
}
