using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// Processor of one command of a web-socket connection: the client's JSON text is read as the command's
    /// class, and the answer goes back through the connection.
    /// </summary>
    public abstract class BaseCommandProcessor<TCommand> : CommandResult where TCommand : BaseClientCommand
    {
        protected BaseCommandProcessor(ConnectionController connectionController, CommandResponseFactory commandResponseFactory)
        {
            ConnectionController = connectionController;
            CommandResponseFactory = commandResponseFactory;
        }

        protected ConnectionController ConnectionController { get; private set; }

        protected CommandResponseFactory CommandResponseFactory { get; private set; }

        public virtual void Initialize()
        {
        }

        public Task ProcessCommandAsync(string commandJson)
        {
            return ProcessCommandAsync(JsonConvert.DeserializeObject<TCommand>(commandJson));
        }

        protected abstract Task ProcessCommandAsync(TCommand command);

        public virtual Task ReleaseAsync()
        {
            return Task.CompletedTask;
        }
    }
}
