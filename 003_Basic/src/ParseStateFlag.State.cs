/// <summary>
/// The members of ParseStateFlag that SingleParser reads: whether parser errors are only logged
/// (ending the processing) instead of thrown, and the data the state carries for the parser.
/// </summary>
public partial class ParseStateFlag
{
    public bool SuppressExceptions { get; set; }

    public object Data { get; set; }
}
