public partial class ParseStateFlag : ParserDescriptor
{
    private bool	_enabled;

    public bool			Enabled	{ get { return _enabled; } set { _enabled = value; } }

    public ParseStateFlag()
    {
        // A new flag starts disabled until the caller enables it.
        Enabled = false;
    }
}
