/// <summary>
/// Maps an input string to a processed string.
/// </summary>
public interface IStringProcessor
{
    string Process(string value);
}
