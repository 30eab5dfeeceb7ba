/*
 * Declares a control-callback service that sets, clears and resets an integer stream limit.
 */
using Gardalor;

[ServiceRegMode(ServiceRegModeAttribute.Mode.SingletonSelfRegReady)]
public interface IStreamLimiter : IService, IControlCallback
{
    void SetLimit(int limit);

    void ClearLimit(int limit);

    void Reset();
}
