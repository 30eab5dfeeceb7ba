/*
 * Adds a read-only boolean IsEnabled property to the IService contract.
 */
using Gardalor;

public interface IFeatureStateService : IService
{
    bool IsEnabled { get; }
}
