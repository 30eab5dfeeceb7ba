/*
 * Wraps a ManualResetEvent in a ContextBase so it can travel as a context.
 */
using System.Threading;

public class ResetEventContext : ContextBase
{
    public ManualResetEvent ResetEvent;

    public ResetEventContext(ManualResetEvent resetEvent)
    {
        ResetEvent = resetEvent;
    }
}
