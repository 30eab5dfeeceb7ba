/*
 * Keeps one command entry per command type and creates each entry lazily through a factory that
 * the constructor obtains from the injected factory. A lookup first checks the concurrent
 * dictionary without a lock, then takes a lock and checks again, so callers that race on the same
 * new type create and initialize only one entry. ShutdownAsync releases every cached entry, and
 * Dispose disposes the factory that was obtained at construction.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.WebSockets;

internal class CommandProcessorRegistry : IService, IDisposable, ICommandProcessor
{
    private readonly ICommandProcessorsFactory _commandProcessorsFactory;
    private readonly ConcurrentDictionary<CommandType, CommandResult> _commandProcessorsDictionary = new ConcurrentDictionary<CommandType, CommandResult>();
    private readonly IMcLogger _logger = LoggerFactory.CreateLogger("WsCommandProcessors");
    private readonly object _creationLock = new object();

    public CommandProcessorRegistry(ICommandProcessorsFactory commandProcessorsFactory)
    {
        _commandProcessorsFactory = commandProcessorsFactory.WebSocketCommandProcessorsFactory();
    }

    public CommandResult ProcessCommand(CommandType commandType, ConnectionController connectionController)
    {
        // This fast path does not take the lock. Any entry found here has already been
        // initialized, because entries are stored only after Initialize returns.
        if (_commandProcessorsDictionary.TryGetValue(commandType, out var commandProcessor))
            return commandProcessor;

        lock (_creationLock)
        {
            // Checks again under the lock, because another thread may have stored this type
            // between the first lookup and acquiring the lock.
            if (_commandProcessorsDictionary.TryGetValue(commandType, out commandProcessor))
                return commandProcessor;

            // Only the first caller's connectionController is used for a given type. Later calls
            // get the cached entry, and the controller they pass is ignored.
            commandProcessor = CreateCommandProcessor(commandType, connectionController);
            // The processor is stored only after Initialize succeeds, and creation is serialized
            // so only one processor is created per type.
            commandProcessor.Initialize();
            _commandProcessorsDictionary[commandType] = commandProcessor;
            return commandProcessor;
        }
    }

    public async Task ShutdownAsync()
    {
        // Releases are awaited one after another. A failed release is logged and does not stop the
        // rest, so one faulty entry still lets the others be released.
        foreach (var commandProcessor in _commandProcessorsDictionary.Values)
        {
            try
            {
                await commandProcessor.ReleaseAsync();
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Error during release command processor");
            }
        }
    }

    private CommandResult CreateCommandProcessor(CommandType commandType,
        ConnectionController connectionController)
    {
#pragma warning disable PC001
        return _commandProcessorsFactory.CreateCommandProcessor(commandType, connectionController);
#pragma warning restore PC001
    }

    public void Dispose()
    {
        _commandProcessorsFactory?.Dispose();
    }
}
