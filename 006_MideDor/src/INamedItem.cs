/// <summary>
/// Read-only contract exposing an item's Name and Title strings.
/// </summary>
internal interface INamedItem
{
	string Name
	{
		get;
	}

	string Title
	{
		get;
	}
}
