/*
 * Exposes the same command handling under the request name "cmd" by deriving from
 * CommandRequestProcessor and adding no behaviour of its own.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.Core;
using Gardalor.Library;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "cmd", RequestProcessorType = typeof(CmdRequestProcessor))]
class CmdRequestProcessor : CommandRequestProcessor
{
    /// <summary>
    /// Takes the storage service before the command context, the reverse of the base constructor's
    /// order, and swaps the two when forwarding all five dependencies.
    /// </summary>
    public CmdRequestProcessor(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService, CommandContext commandProcessorExecContext,
        RequestProcessorLocator requestProcessorLocator, IAuthorizator authorizator)
    : base(serverProvidingService, commandProcessorExecContext, configStorageService, requestProcessorLocator, authorizator)
    {
    }
}
