/// <summary>
/// Stores one boolean flag, false by default, behind plain get and set methods.
/// </summary>
public class FlagHolder : Gardalor.IService, IFlagHolder
{
    private bool _isEnabled;

    public bool GetIsEnabled() { return _isEnabled; }
    public void SetIsEnabled(bool value) { _isEnabled = value; }
}
