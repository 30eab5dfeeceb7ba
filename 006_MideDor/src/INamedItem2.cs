/// <summary>
/// Extends INamedItem with a read-only Label string.
/// </summary>
internal interface INamedItem2 : INamedItem
{
    string Label { get; }
}
