/*
 * Reads frames whose header block gives a body length in a Content-Length or DataLen line.
 * ReadFrame alternates between ParseHeaders, which scans CRLF-terminated lines from ReadOffset and
 * sets contentLength and contentType, and copying exactly contentLength body bytes once they are
 * buffered. headerParsed records which step is due.
 */
#pragma warning disable 0108
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class MultipartFrameReader4 : FrameReaderBase
{
	private bool headerParsed;
	private string contentType;
	private int contentLength;
	
	public MultipartFrameReader4(Stream source) : base(source)
	{
		MarkerLength = "Content-Length".Length;
		
		headerParsed = false;
		contentLength = -1;
		
		contentType = string.Empty;
	}
	
	private bool ParseHeaders()
	{
		bool found = false;
		int previous = ReadOffset;
		int lineStart = previous;
		int current = previous + 1;
		
		for (; !found && current < WriteOffset; current++)
		{
			if (Buffer[previous] == Convert.ToByte('\r') && Buffer[current] == Convert.ToByte('\n'))
			{
				string line = Encoding.ASCII.GetString(Buffer, lineStart, previous - lineStart);
				lineStart = current + 1;
				
				line.ToLower();
				
				// Стандартный http
				if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
				{
					var match = Regex.Match(line, @"\d+");
					if (match != Match.Empty)
						contentLength = ParseContentLength(match.Value);
				}

				if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
				{
					var match = Regex.Match(line, @"\d+");
					if (match != Match.Empty)
						contentLength = ParseContentLength(match.Value);
				}
				
				if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
				{
					string[] parts = line.Split(new char[] { ':' });
					if (parts.Length > 1)
						contentType = parts[1].Trim();
				}
				
				// A blank line ends the headers only once a positive length was seen, so a blank
				// line before the length header is passed over.
				found = line == "" && contentLength > 0;
			}

			previous = current;
		}

		if (found)
		{
			// The loop's final increment leaves current one past the LF of the blank line, at the
			// first body byte.
			ReadOffset = current;
			AvailableBytes = WriteOffset - ReadOffset;
		}
		else
		{
			// ReadOffset stays put on failure, so the whole header block is rescanned once more
			// data arrives.
			contentLength = -1;
		}
		
		return found;
	}

	private static int ParseContentLength(string value)
	{
		int length;
		// Digits that are not a valid int, including ones that overflow, fail TryParse, and both
		// they and lengths over MaxFrameBufferSize throw.
		if (!int.TryParse(value, out length) || length > MaxFrameBufferSize)
			throw new IOException("Неверный размер кадра в заголовке (камера шлёт неверные данные)");
		return length;
	}

	public override byte[] ReadFrame()
	{
		byte[] frame = null;
		contentLength = -1;
		contentType = string.Empty;

		while (frame == null)
		{
			if (AvailableBytes >= contentLength && headerParsed)
			{
				frame = new byte[contentLength];
				System.Buffer.BlockCopy(Buffer, ReadOffset, frame, 0, contentLength);
				ReadOffset += contentLength;
				AvailableBytes = WriteOffset - ReadOffset;
				headerParsed = false;
				return frame;
			}

			if (AvailableBytes > MarkerLength && !headerParsed)
				headerParsed = ParseHeaders();
			if (!headerParsed || AvailableBytes < contentLength)
			{
				// Unread bytes move to index 0 only when less than ReadChunkSize is free, and
				// FillBuffer grows the buffer if that is still too little.
				if (BufferCapacity - WriteOffset < ReadChunkSize)
				{
					if (AvailableBytes != 0 && ReadOffset != 0)
					{
						if (AvailableBytes + ReadOffset <= Buffer.Length)
							System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, AvailableBytes);
						else
							throw new Exception("Ошибка: " + AvailableBytes.ToString() + " + " + ReadOffset.ToString() + " > " + Buffer.Length.ToString());
					}
					ReadOffset = 0;
					WriteOffset = AvailableBytes;
				}

				if (FillBuffer(ReadChunkSize) == 0)
					return null;
			}
		}

		return frame;
	}
		
	/// <summary>
	/// Both values keep the last parsed header after ReadFrame returns, until the next call resets
	/// them.
	/// </summary>
	public int ContentLength => contentLength;
		
	public string ContentType => contentType;
}
