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

    public CommonConfig GetCommonConfig()
    {
        return _commonConfig;
    }
}
