/// <summary>
/// The contract the server's flag holder (FlagHolder) is registered under.
/// </summary>
public interface IFlagHolder
{
}
