/*
 * Sets the archive time service's current UTC archive time to Time and returns null, without using
 * the execution host.
 */
using System;
using Gardalor.Config;

public class SetTimeProcessor : ClientCommandProcessorBase
{
    public DateTime Time;
    public override bool CanExecute()
    {
        // Refuses to run while Time equals default(DateTime), which is DateTime.MinValue, whether
        // the field was never set or was set to that value.
        return Time != default(DateTime);
    }

    public SetTimeProcessor(ICommonConfigReader commonConfigReader)
        : base(commonConfigReader)
    {
    }

    protected override object ExecuteCommand(IChannelCommandHost execContext)
    {
        ServerInfoProvider.Instance.ArchiveTimeService.CurArchTimeUtc = Time;
        return null;
    }
}
