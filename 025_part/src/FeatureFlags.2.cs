/// <summary>
/// Reports every feature switch as off: each property returns a fixed false, so no setting can
/// change it.
/// </summary>
public class FeatureFlags : Gardalor.IService, IFeatureFlags
{
    public bool IsAutoUpdateEnabled { get { return false; } }
    public bool IsSilentMode { get { return false; } }
    public bool IsTrayIconHidden { get { return false; } }
    public bool IsBetaChannel { get { return false; } }
    public bool IsRollbackAllowed { get { return false; } }
}
