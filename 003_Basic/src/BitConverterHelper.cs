/*
 * Base64 helpers. Decoding tries the framework decoder and falls back to AlternativeBase64Decoder.
 * ASCII encoding runs through ToBase64Transform block by block. UTF-8 encoding passes the text's
 * UTF-8 bytes to ByteTextEncoder.
 */
using System;

public static class BitConverterHelper
{
	public static byte[] DecodeBase64(string str)
	{
		try
		{
			// A length that is not a multiple of four skips the framework decoder and goes
			// straight to the fallback. A format error is logged and also falls back. A null input
			// throws here and is not caught.
			if (str.Length % 4 == 0)
				return Convert.FromBase64String(str);
		}
		catch (FormatException ex)
		{
			LogFacade.LogExceptionMessage(ex, string.Format("Incorrect format of Base64 string: {0}. Alternative Base64 decoder will be used.", str));
		}

		return Base64StringToBytesAlternative(str);
	}

	public static string ToBase64Ascii(string str)
	{
		System.Security.Cryptography.ICryptoTransform transform = new System.Security.Cryptography.ToBase64Transform();

		// Encoding.ASCII turns any non-ASCII character into '?' before encoding.
		byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(str);
		byte[] outputBytes = new byte[transform.OutputBlockSize];

		System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();

		int offset = 0;
		// The transform takes 3-byte input blocks and gives 4 characters each, and offset counts
		// the bytes consumed. For example, "abcd" runs one block, and the final call pads the
		// single remaining byte, giving "YWJjZA==".
		for (int i = 0; i < inputBytes.Length / transform.InputBlockSize; i++)
		{
			offset += transform.InputBlockSize;
			transform.TransformBlock(inputBytes, i * transform.InputBlockSize, transform.InputBlockSize, outputBytes, 0);
			memoryStream.Write(outputBytes, 0, transform.OutputBlockSize);
		}

		outputBytes = transform.TransformFinalBlock(inputBytes, offset, inputBytes.Length - offset);
		memoryStream.Write(outputBytes, 0, outputBytes.Length);

		str = System.Text.Encoding.ASCII.GetString(memoryStream.ToArray());
		memoryStream.Close();

		return str;
	}

	public static string EncodeUtf8Text(string source)
	{
		var base64Encoder = new ByteTextEncoder(System.Text.Encoding.UTF8.GetBytes(source));

		var result = new System.Text.StringBuilder();
		result.Append(base64Encoder.GetEncoded());
		return result.ToString();
	}

	public static byte[] Base64StringToBytesAlternative(string s)
	{
		var base64Decoder = new AlternativeBase64Decoder(s.ToCharArray());
		return base64Decoder.GetDecoded();
	}
}
