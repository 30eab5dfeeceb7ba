/// <summary>
/// Names one input port whose reported state is inverted when IsToggle, set from the constructor's
/// invert argument, is true.
/// </summary>
class PortSelector
{
    private readonly string _name;
    private readonly bool _isToggle;

    public PortSelector(string name, bool invert)
    {
        _name = name;
        _isToggle = invert;
    }

    public string Name
    {
        get { return _name; }
    }

    public bool IsToggle
    {
        get { return _isToggle; }
    }
}
