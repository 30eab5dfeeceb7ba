/// <summary>
/// Converts a string into its escaped form through one Escape method.
/// </summary>
public interface IStringEscaper
{
    string Escape(string value);
}
