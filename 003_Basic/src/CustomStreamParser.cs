using System.IO;

public class CustomStreamParser : ParserParameters
{
    private ParseStateFlag	_state;
    public ParseStateFlag State { get { return _state; } set { _state = value; } }

    public CustomStreamParser()
    {

    }

    /// <summary>
    /// The state may be null; it is stored as passed and no default flag is created.
    /// </summary>
    public CustomStreamParser(Stream stream, ParseStateFlag state = null) : base(stream) { State = state; }
}
