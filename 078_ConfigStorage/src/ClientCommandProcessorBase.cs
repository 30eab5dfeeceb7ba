/*
 * Base for client commands that report themselves enabled and executable by default. Execute
 * requires the incoming context to also implement IChannelCommandHost, throws a GardalorException
 * if it does not, and otherwise passes it to the subclass's ExecuteCommand.
 */
using Gardalor;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.Config;

public abstract class ClientCommandProcessorBase : CommandProcessorBase
{
    protected ICommonConfigReader CommonConfigReader { get; }

    protected ClientCommandProcessorBase(ICommonConfigReader commonConfigReader)
    {
        CommonConfigReader = commonConfigReader;
    }

    public override bool IsEnabled
    {
        get { return true; }
    }

    public override bool CanExecute()
    {
        return true;
    }

    /// <summary>
    /// Sealed, so every subclass goes through this context type check.
    /// </summary>
    public sealed override object Execute(CommandContext e)
    {
        IChannelCommandHost execContext = e as IChannelCommandHost;

        if (execContext == null)
            throw new GardalorException("Не верный формат контектса исполнения клиентской команды.");


        return ExecuteCommand(execContext);
    }

    protected abstract object ExecuteCommand(IChannelCommandHost execContext);
}
