/*
 * A service that exposes a single flag telling whether it is ready.
 */
using Gardalor;
public interface IReadyState : IService
{
    bool IsReady { get; }
}
