/// <summary>
/// Supplies update switches through IUpdateFlags; all four getters return false, so prerelease,
/// forced, silent and disabled modes are always off.
/// </summary>
public class UpdateFlags :
    Gardalor.IService,
    IUpdateFlags
{
    public bool IsPrerelease
    {
        get
        {
            return false;
        }
    }

    public bool IsForceUpdate
    {
        get
        {
            return false;
        }
    }

    public bool IsSilentMode
    {
        get
        {
            return false;
        }
    }

    public bool IsDisabled
    {
        get
        {
            return false;
        }
    }
}
