/*
 * Answers whether a client should update automatically. It returns AutoUpdate only when beta-level
 * client updates exist for the requester's bitness and AutoUpdateChecker.IsAppDdateHasAlwaysStatus
 * accepts the requester's version; every other case returns NotAutoUpdate. The attribute requires
 * authentication, a license and the same version, but lets the processor run in an incorrect state
 * and without configuration.
 */
using Gardalor.ClientServer.Common.Client;
using Gardalor.ClientServer.Requests;
using Gardalor.ClientServer.Responses;
using Gardalor.RawProcessors;

namespace Gardalor.ClientServer.RawProcessors
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = true, NeedSameVersion = true,
        CanExecuteWhenIncorrectState = true)]
    internal class AutoUpdateStatusRequestProcessor
        : SingleObjectRequestProcessor<AutoUpdateStatusRequest, AutoUpdateStatusResponse>
    {
        protected override AutoUpdateStatusResponse ProcessAndGetResult(AutoUpdateStatusRequest request)
        {
            var currentAppVersion = request.ProductTypeVersion;
            var updateTargetType = new UpdateType
            {
                UpdateLevel = AutoUpdateLevels.Beta,
                Is64Bit = request.Is64Bit,
                UpdateTargetType = AutoUpdateType.Client
            };

            if (AutoUpdateChecker.HaveUpdates(updateTargetType))
            {
                if (AutoUpdateChecker.IsAppDdateHasAlwaysStatus(currentAppVersion))
                {
                    return new AutoUpdateStatusResponse(AutoUpdateStatus.AutoUpdate);
                }
            }

            return new AutoUpdateStatusResponse(AutoUpdateStatus.NotAutoUpdate);
        }
    }
}
