/*
 * Maps one string to another through a single Transform method.
 */
namespace Basic
{
    public interface IStringTransformer
    {
        string Transform(string value);
    }
}
