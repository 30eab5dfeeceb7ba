/*
 * Registers DeleteSessionProcessor for "delete_session" with NeedAuth false; it adds nothing to
 * RequestProcessorBase.
 */
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(RequestName = "delete_session", RequestProcessorType = typeof(DeleteSessionProcessor), NeedAuth = false)]
class DeleteSessionProcessor : RequestProcessorBase
{
    public DeleteSessionProcessor()
        : base()
    {
    }
}
