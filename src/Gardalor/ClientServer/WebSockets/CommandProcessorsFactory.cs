using System;
using System.Linq;
using System.Reflection;
using Gardalor.Network.WebSockets;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// Makes web-socket command processors from the processors the modules registered, by their
    /// CommandTypeAttribute: the processor's constructor is given the connection, and the server's services
    /// for its other parameters. A command no processor serves is a CommandProcessorNotFoundException.
    /// </summary>
    public class CommandProcessorsFactory : ICommandProcessorsFactory
    {
        private readonly ProcessorRegistry _processors;
        private readonly IServiceLocator _services;

        public CommandProcessorsFactory(ProcessorRegistry processors, IServiceLocator services)
        {
            _processors = processors;
            _services = services;
        }

        public ICommandProcessorsFactory WebSocketCommandProcessorsFactory()
        {
            return this;
        }

        public CommandResult CreateCommandProcessor(CommandType commandType, ConnectionController connectionController)
        {
            var processorType = _processors.ProcessorTypes.FirstOrDefault(t =>
                typeof(CommandResult).IsAssignableFrom(t) &&
                t.GetCustomAttributes(typeof(CommandTypeAttribute), false).Cast<CommandTypeAttribute>().Any(a => a.CommandType == commandType));
            if (processorType == null)
                throw new CommandProcessorNotFoundException("No processor for the command " + commandType);

            var constructor = processorType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length).First();
            var resolve = typeof(IServiceLocator).GetMethod("Resolve");
            var arguments = constructor.GetParameters()
                .Select(p => p.ParameterType == typeof(ConnectionController)
                    ? connectionController
                    : p.HasDefaultValue ? p.DefaultValue
                    : resolve.MakeGenericMethod(p.ParameterType).Invoke(_services, null))
                .ToArray();
            return (CommandResult)constructor.Invoke(arguments);
        }

        public void Dispose()
        {
        }
    }
}
