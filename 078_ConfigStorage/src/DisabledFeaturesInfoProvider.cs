/// <summary>
/// Gives the REST resources the features the licence leaves out (the storage's registered DisabledFeaturesInfo).
/// </summary>
public class DisabledFeaturesInfoProvider
{
    private readonly DisabledFeaturesInfo _disabledFeaturesInfo;

    public DisabledFeaturesInfoProvider(DisabledFeaturesInfo disabledFeaturesInfo)
    {
        _disabledFeaturesInfo = disabledFeaturesInfo;
    }

    public DisabledFeaturesInfo GetDisabledFeaturesInfo()
    {
        return _disabledFeaturesInfo;
    }
}
