/// <summary>
/// Maps one string value to another string.
/// </summary>
public interface IStringConverter
{
    string Convert(string value);
}
