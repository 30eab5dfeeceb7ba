/*
 * Joins trimmed non-blank strings with single spaces; for example, {" a ", null, "  ", "b"} gives
 * "a b".
 */
using System.Text;

internal class StringJoiner
{
	public static string JoinNonBlank(string[] parts)
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (string text in parts)
		{
			if (!string.IsNullOrWhiteSpace(text))
			{
				stringBuilder.Append(text.Trim());
				stringBuilder.Append(" ");
			}
		}
		return stringBuilder.ToString().Trim();
	}
}
