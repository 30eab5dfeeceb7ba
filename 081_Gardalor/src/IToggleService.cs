/*
 * Declares a service exposing a single read-only enabled flag.
 */
using Gardalor;

public interface IToggleService : IService
{
    bool IsEnabled { get; }
}
