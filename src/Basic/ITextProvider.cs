/*
 * Supplies a string through a single parameterless GetText method.
 */
namespace Basic
{
    public interface ITextProvider
    {
        string GetText();
    }
}
