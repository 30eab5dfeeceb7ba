/// <summary>
/// Supplies a name as a string.
/// </summary>
public interface INameProvider
{
    string GetName();
}
