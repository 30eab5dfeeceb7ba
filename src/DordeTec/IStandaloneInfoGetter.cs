/*
 * Lets callers fetch the current server info or subscribe to its changes.
 */
namespace DordeTec
{
    public interface IStandaloneInfoGetter
    {
        event StandaloneInfoChangedHandler StandaloneInfoChanged;

        IStandaloneInfo GetStandaloneInfo();
    }
}
