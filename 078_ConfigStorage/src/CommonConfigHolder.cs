using Gardalor.Config;

/// <summary>
/// Holds one configuration given to it, for the readers that take a holder (the user-block check, the proxy
/// router).
/// </summary>
public class CommonConfigHolder : ICommonConfigReader
{
    private readonly CommonConfig _commonConfig;

    public CommonConfigHolder(CommonConfig commonConfig)
    {
        _commonConfig = commonConfig;
    }

#pragma warning disable 0067
    // The held configuration never changes, so these are never raised.
    public event System.Action ConfigOnServerChanged;

    public event System.Action ConfigOnServerChangedCritical;
#pragma warning restore 0067

    public bool ConfigExists
    {
        get { return _commonConfig != null; }
    }

    public CommonConfig GetCommonConfig()
    {
        return _commonConfig;
    }
}
