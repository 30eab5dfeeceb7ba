using System;

/// <summary>
/// Вспомогательные методы для разбора строк.
/// </summary>
public static class LegacyStringHelper
{
	[Obsolete("Устарело от 01.10.2014. Следует использовать парсинг через регулярки")]
	public static string ExtractBetweenChars(string text, string key, char[] startChars, char[] endChars)
	{
		// оставлено для совместимости с предыдущими версиями basic'ов
		string[] lines = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

		int startIndex = 0;
		int endIndex = 0;
		foreach (string line in lines)
		{
			startIndex = line.ToUpper().IndexOf(key.ToUpper());
			if (startIndex == -1)
			{
				continue;
			}

			startIndex = line.IndexOfAny(startChars, startIndex);

			if (startIndex == -1
				|| startIndex >= line.Length - 1)
			{
				continue;
			}

			endIndex = line.IndexOfAny(endChars, startIndex + 1);

			if (endIndex == -1)
			{
				endIndex = line.Length - 1;
				if (endIndex - startIndex > 0)
				{
					return line.Substring(startIndex + 1, endIndex - startIndex);
				}
			}
			else if (endIndex - startIndex - 1 > 0)
			{
				return line.Substring(startIndex + 1, endIndex - startIndex - 1);
			}
		}

		return string.Empty;
	}

	
	/// <summary>
	/// Метод возвращает текст, расположенный после footnote и charB, между первым из символов charC и первым следующим за ним символом из charD.
	/// </summary>
	/// <param name="charA">Исходная строка.</param>
	/// <param name="footnote">Строка, после которой начинается поиск.</param>
	/// <param name="charB">Строка, которая ищется после footnote.</param>
	/// <param name="charC">Символы начала значения.</param>
	/// <param name="charD">Символы конца значения.</param>
	[Obsolete("Устарело от 01.10.2014. Следует использовать парсинг через регулярки")]
	public static string ExtractBetweenDelimiters(string charA, string footnote, string charB, char[] charC, char[] charD)
	{
		int iStartPos = charA.IndexOf(footnote, StringComparison.InvariantCultureIgnoreCase);
		if (iStartPos == -1)
		{
			return null;
		}

		iStartPos += footnote.Length;

		iStartPos = charA.IndexOf(charB, iStartPos, StringComparison.InvariantCultureIgnoreCase);
		if (iStartPos == -1)
		{
			return null;
		}

		iStartPos += charB.Length;

		iStartPos = charA.IndexOfAny(charC, iStartPos);
		if (iStartPos == -1)
		{
			return null;
		}

		iStartPos++;

		int iEndPos = charA.IndexOfAny(charD, iStartPos);
		if (iEndPos == -1)
		{
			return null;
		}

		return charA.Substring(iStartPos, iEndPos - iStartPos);
	}

	/// <summary>
	/// Добавляет сегмент к пути url перед строкой запроса.
	/// </summary>
	/// <param name="url">Исходный url.</param>
	/// <param name="segment">Добавляемый сегмент пути.</param>
	[Obsolete("Устарело от 01.10.2014. Используется в старых Basic'ах. Следует использовать парсинг через регулярки")]
	public static string AppendPathSegment(string url, string segment)
	{
		// надо отсечь ? (если она есть - после queryIndex)

		string result = null;
		// Пример url
		// http://192.168.6.136/axis-cgi/jpg/image.cgi?resolution=704x576
		if (url.Contains("?"))
		{
			int queryIndex = url.IndexOf("?");
			string path = url.Substring(0, queryIndex);
			string query = url.Substring(queryIndex, url.Length - queryIndex);
			result = path + "/" + segment + query;
		}
		else
		{
			result = url + "/" + segment;
		}

		return result;
	}
}
