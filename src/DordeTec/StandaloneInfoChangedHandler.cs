/*
 * Callback signature for info changes, receiving the updated info object.
 */
namespace DordeTec
{
    public delegate void StandaloneInfoChangedHandler(IStandaloneInfo info);
}
