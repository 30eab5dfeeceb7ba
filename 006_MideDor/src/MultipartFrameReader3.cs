/*
 * Splits a stream of header-prefixed frames into byte arrays. ReadFrame loops: with a parsed
 * header and enough buffered bytes it copies out contentLength bytes; otherwise it runs
 * TryParseHeader, then compacts the buffer and reads another chunk. TryParseHeader scans
 * CRLF-ended lines for a length and a type, and succeeds at a blank line once a positive length is
 * known. headerParsed carries that result between loop passes.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

public class MultipartFrameReader3 : FrameBufferReader2
{
	private bool headerParsed;
	private string contentType;
	private int contentLength;
	public MultipartFrameReader3(Stream source)
		: base(source)
	{
		MinHeaderLength = "Content-Length".Length;
		headerParsed = false;
		contentLength = -1;
		contentType = string.Empty;
	}

	private bool TryParseHeader()
	{
		bool found = false;
		int previous = ReadOffset;
		int lineStart = previous;
		int index = previous + 1;
		for (; !found && index < WriteOffset; index++)
		{
			// previous trails index by one, so a CR at previous and an LF at index end a line that
			// runs from lineStart up to the CR.
			if (Buffer[previous] == 13 && Buffer[index] == 10)
			{
				string line = Encoding.ASCII.GetString(Buffer, lineStart, previous - lineStart);
				lineStart = index + 1;
				line.ToLower();
				if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
				{
					// Takes the first run of digits, so "Content-Length: 5120" gives 5120.
					Match lengthMatch = Regex.Match(line, @"\d+");
					if (lengthMatch != Match.Empty)
					{
						contentLength = int.Parse(lengthMatch.Value);
					}
				}
				if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
				{
					Match dataLenMatch = Regex.Match(line, @"\d+");
					if (dataLenMatch != Match.Empty)
					{
						contentLength = int.Parse(dataLenMatch.Value);
					}
				} 
				if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
				{
					string[] parts = line.Split(new char[] { ':' });
					if (parts.Length > 1)
					{
						contentType = parts[1].Trim();
					}
				}
				// A blank line seen before any positive length does not end the header; scanning
				// goes on.
				found = line == "" && contentLength > 0;
			}
			previous = index;
		}
		if (found)
		{
			// index has already been incremented past the LF, so ReadOffset lands on the first
			// body byte.
			ReadOffset = index;
			AvailableBytes = WriteOffset - ReadOffset;
		}
		else
		{
			// ReadOffset is left unchanged on failure, so the next attempt rescans the same header
			// once more data has arrived.
			contentLength = -1;
		}
		return found;
	}

	public virtual byte[] ReadFrame()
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
			if (AvailableBytes > MinHeaderLength && !headerParsed)
			{
				headerParsed = TryParseHeader();
			}
			if (!headerParsed || AvailableBytes < contentLength)
			{
				// With fewer than 102400 bytes free at the end, unread bytes move to the front
				// before the next read.
				if (BufferCapacity - WriteOffset < ReadChunkSize)
				{
					if (AvailableBytes != 0 && ReadOffset != 0)
					{
						if (AvailableBytes + ReadOffset <= Buffer.Length)
						{
							System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, AvailableBytes);
						}
						else
						{
							throw new Exception("Ошибка: " + AvailableBytes.ToString() + " + " + ReadOffset.ToString() + " > " + Buffer.Length.ToString());
						}
					}
					ReadOffset = 0;
					WriteOffset = AvailableBytes;
				}
				if (FillBuffer(ReadChunkSize) == 0)
				{
					return null;
				}
			}
		}
		return frame;
	}

	public int ContentLength
	{
		get
		{
			return contentLength;
		}
	}

	public string ContentType
	{
		get
		{
			return contentType;
		}
	}
}
