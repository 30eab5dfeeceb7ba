/*
 * Implements IFeatureFlags as a registered service whose four checks each return a constant false,
 * so every flag reads as off.
 */
using Gardalor;

public class FeatureFlags :
    IService, IFeatureFlags
{
    // *******************************************************************************************************
    // PROPERTIES
    // *******************************************************************************************************

    public bool IsAutoStartEnabled()
    {
        // No state, input or configuration is read, so the result never changes between calls.
        return false;
    }

    public bool IsTelemetryEnabled()
    {
        return false;
    }

    public bool IsDebugMode()
    {
        return false;
    }

    public bool IsProxyEnabled()
    {
        return false;
    }
}
