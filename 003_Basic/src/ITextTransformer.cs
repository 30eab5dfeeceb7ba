/// <summary>
/// Maps one string to another through Transform.
/// </summary>
public interface ITextTransformer
{
  string Transform(string text);
}
