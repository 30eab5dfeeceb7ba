/// <summary>
/// Exception for marshaling failures; every message gets a fixed label as its prefix.
/// </summary>
public class MarshalingException : System.Exception
{
    public MarshalingException(string message)
        : base("Analysis System data marshaling error: " + message)
    { }
}
