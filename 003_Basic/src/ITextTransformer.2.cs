/// <summary>
/// Maps an input string to a transformed output string.
/// </summary>
public interface ITextTransformer {
	string Transform(string text);
}
