/// <summary>
/// Defines a matcher that takes a reference color through SetColor and tests RGB triples with
/// MatchesColor.
/// </summary>
public interface IColorMatcher
{
	void SetColor(byte r, byte g, byte b);

	bool MatchesColor(byte r, byte g, byte b);
}
