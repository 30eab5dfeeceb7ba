/*
 * Exposes a single on/off flag as a registered service.
 */
using Gardalor;

public interface IFeatureSwitch : IService
{
    bool IsEnabled { get; }
}
