/*
 * These static checks work on file names: one reports any character other than a letter, digit,
 * underscore, hyphen, dot or space; one strips characters the platform forbids; one rejects null,
 * empty or forbidden-character names.
 */
using System.IO;
using System.Linq;

public static class FileNameHelper
	{
		public static bool HasUnsafeCharacters(string fileName)
		{
			foreach (char ch in fileName)
			{
				//проверка на разрешенные разделители в имени файла
				var isContainsInvalidSymbols = char.IsLetter(ch) || char.IsDigit(ch);
				var isContainsValidSymbols = "_-. ".Contains(ch.ToString());
				if (!isContainsInvalidSymbols && !isContainsValidSymbols)
					return true;
			}
			return false;
		}

		public static string RemoveInvalidCharacters(string name)
		{
			var invalidChars = Path.GetInvalidFileNameChars();
			var result = string.Empty;
			for (var i = 0; i < name.Length; ++i)
			{
				if (!invalidChars.Contains(name[i]))
				{
					result += name[i];
				}
			}
			return result;
		}

		public static bool IsValidFileName(string name)
		{
			return !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}
	}
