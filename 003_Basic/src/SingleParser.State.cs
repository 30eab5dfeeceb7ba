/// <summary>
/// The rest of SingleParser: the parse state it takes from its CustomStreamParser settings in
/// InitializeParameters (the flag itself and the data the flag carries).
/// </summary>
public partial class SingleParser
{
    private ParseStateFlag _state;

    private object _stateData;
}
