/*
 * Runs car commands against one shared context. CarCommandProcessor.Start builds a
 * BarrierCommandContext holding the car record gateway, a manual barrier flag and a writer for
 * barrier events. ExecuteCommandAsync passes each command, together with that context, to an
 * executor chosen by CommandExecutorFactory. Stop marks the current context cancelled and records
 * the stop, so a later Start creates a context that is already cancelled.
 */
using System;
using System.Threading.Tasks;
using AutoVPRSPlugin;
using CommonTools.DataQueue;
using PlateRecognition;
using PlateRecognition.Commands;

class BarrierCommandContext : CarCommandContext
{
    /// <summary>
    /// The only context state that changes after construction; CarCommandProcessor sets it through
    /// the IsCancelled setter.
    /// </summary>
    private bool _isCancelled;
    private readonly ICarDataGateway _carRecordProvider;
    private readonly bool _isManualControl;
    private readonly IQueueWriter<CmdBarrierEvent> _barrierEventWriter;
    public override bool IsCancelled
    {
        get
        {
            return _isCancelled;
        }
        set
        {
            _isCancelled = value;
        }
    }
    public override ICarDataGateway CarRecordProvider
    {
        get
        {
            return _carRecordProvider;
        }
    }
    public override bool IsManualControl
    {
        get
        {
            return _isManualControl;
        }
    }
    public override IQueueWriter<CmdBarrierEvent> BarrierEventWriter
    {
        get
        {
            return _barrierEventWriter;
        }
    }

    public BarrierCommandContext(ICarDataGateway carRecordProvider, bool isManualControl, IQueueWriter<CmdBarrierEvent> barrierEventWriter)
    {
        this._carRecordProvider = carRecordProvider;
        this._isManualControl = isManualControl;
        this._barrierEventWriter = barrierEventWriter;
    }
}
class CarCommandProcessor : ICarCommandChannel
{
    private bool _isDisable;
    private BarrierCommandContext _commandContext;
    private readonly CommandExecutorFactory _executorFactory = new CommandExecutorFactory();

    public void Start(ChannelSettings settings, ICarDataGateway carRecordProvider, DataQueue<CmdBarrierEvent> outputCmdBarrierQueue)
    {
        // Manual control needs both plugin barrier flags set; null settings give false.
        bool enabledManualBarrier = settings != null && settings.PluginBarrierControlEnabled && settings.PluginBarrierManualControlEnabled;
        this._commandContext = new BarrierCommandContext(carRecordProvider, enabledManualBarrier, (IQueueWriter<CmdBarrierEvent>)outputCmdBarrierQueue);
        // After Stop, _isDisable stays true, so a later Start still replaces the context but
        // cancels it at once.
        if (!this._isDisable)
            return;
        this._commandContext.IsCancelled = true;
    }

    public void Stop()
    {
        // Stop before any Start finds no context, but the flag set below still makes the next
        // Start cancel its new context.
        if (this._commandContext != null)
            this._commandContext.IsCancelled = true;
        this._isDisable = true;
    }

    public async Task<CarCommandResult> ExecuteCommandAsync(CarCommand command)
    {
        // The field is read once into a local, so a Start that swaps the context mid-call does not
        // change which context this command uses.
        BarrierCommandContext context = this._commandContext;
        if (context == null)
            throw new CarException("Невозможно выполнить Car-команду, т.к. еще не было инициализации.");
        return await this._executorFactory.GetExecutor(command).Execute(command, context);
    }
}
