/// <summary>
/// Holds a settable source instance name, which is null right after construction.
/// </summary>
public class ParserDescriptor
{
	private string _messageSourceInstanceName;

	public string SourceInstanceName { get { return _messageSourceInstanceName; } set { _messageSourceInstanceName = value; } }

	public ParserDescriptor()
	{
		SourceInstanceName = null;
	}
}
