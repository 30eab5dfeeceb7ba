using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Helpers для кодирования и декодирования
/// </summary>
public static class Base64Helper
{
	/// <summary>
	/// Возвращает байтовый массив при декодировании строки с основанием 64
	/// </summary>
	/// <param name="text">Строка для декодирования</param>
	/// <returns>Байтовый массив</returns>
	public static byte[] DecodeBase64(string text)
	{
		try
		{
			// Lengths not divisible by four skip the standard decoder and go straight to the
			// alternative one.
			if (text.Length % 4 == 0)
			{
				return Convert.FromBase64String(text);
			}
		}
		catch (FormatException exception)
		{
			// Invalid standard Base64 is logged and then decoded with the alternative decoder
			// instead of failing.
			Logger._xIejkrE2Tq8EypwzMicK49OGFFc(exception, string.Format("Incorrect format of Base64 string: {0}. Alternative Base64 decoder will be used.", text));
		}

		return DecodeAlternativeBase64(text);
	}

	/// <summary>
	/// Возвращает строку с кодированной строкой с основанием 64
	/// </summary>
	/// <param name="text">Строка для кодирования</param>
	/// <returns>Текстовая cтрока</returns>
	public static string ToBase64Ascii(string text)
	{
		//бинарное представление набора символов
		var transform = new ToBase64Transform();
		// ASCII encoding replaces non-ASCII characters with '?', so the result matches UTF-8
		// encoding only for ASCII input.
		var inputBytes = System.Text.Encoding.ASCII.GetBytes(text);
		//выходной буфер
		var outputBuffer = new byte[transform.OutputBlockSize];
		//Основной поток в памяти
		var stream = new System.IO.MemoryStream();

		int offset = 0;
		// Whole three-byte blocks are converted here; the remainder, possibly empty, goes to
		// TransformFinalBlock, which adds the padding.
		for (int blockIndex = 0; blockIndex < inputBytes.Length / transform.InputBlockSize; blockIndex++)
		{
			// offset ends at the start of the unconverted tail, e.g. 7 bytes give two blocks and
			// offset 6.
			offset += transform.InputBlockSize;
			//конвертирование
			transform.TransformBlock(inputBytes, blockIndex * transform.InputBlockSize, transform.InputBlockSize, outputBuffer, 0);
			stream.Write(outputBuffer, 0, transform.OutputBlockSize);
		}
		//последние данные
		outputBuffer = transform.TransformFinalBlock(inputBytes, offset, inputBytes.Length - offset);
		stream.Write(outputBuffer, 0, outputBuffer.Length);
		text = System.Text.Encoding.ASCII.GetString(stream.ToArray());
		//освобождение памяти
		stream.Close();

		return text;
	}

	public static string EncodeUtf8Text(string text)
	{
		// The text is encoded as UTF-8 before conversion, unlike ToBase64Ascii.
		var encoder = new ByteStringEncoder(System.Text.Encoding.UTF8.GetBytes(text));
		var builder = new System.Text.StringBuilder();
		builder.Append(encoder._C4JfqLpSLeaKqWGa3CZ9UYW4BwC());
		return builder.ToString();
	}

	/// <summary>
	/// Возвращает байтовый массив при декодировании строки с основанием 64
	/// </summary>
	/// <param name="text">Строка для декодирования</param>
	/// <returns>Байтовый массив</returns>
	public static byte[] DecodeAlternativeBase64(string text)
	{
		var decoder = new Base64AlternativeDecoder(text.ToCharArray());
		return decoder._xjUwZEp6LUwBi7JlcyRn4afItTS();
	}
}
