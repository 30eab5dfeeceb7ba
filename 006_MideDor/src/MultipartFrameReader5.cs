/*
 * Splits a byte stream of header blocks and payloads into frames. ReadSegment loops: with more
 * than 14 bytes buffered it calls TryParseHeader, which moves FrameStart past the header, and once
 * the full payload is buffered it copies it out and advances FrameStart past it. headerParsed
 * carries the header state between passes, and the buffer is compacted and refilled in 102400-byte
 * reads.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class MultipartFrameReader5 : FrameReaderBase
{
	private bool headerParsed;

	private string contentType;

	private int frameLength;

	public int FrameLength => frameLength;

	public string ContentType => contentType;

	public MultipartFrameReader5(Stream stream)
		: base(stream)
	{
		HeaderProbeLength = "Content-Length".Length;
		headerParsed = false;
		frameLength = -1;
		contentType = string.Empty;
	}

	private bool TryParseHeader()
	{
		bool headerFound = false;
		int prev = FrameStart;
		int lineStart = prev;
		int i;
		// prev trails i by one, so a line ends where Buffer[prev] is CR and Buffer[i] is LF, and
		// its text leaves out the CR. For "Content-Length: 1234" the first digit run gives 1234.
		for (i = prev + 1; !headerFound && i < BufferEnd; i++)
		{
			if (Buffer[prev] == 13 && Buffer[i] == 10)
			{
				string headerLine = Encoding.ASCII.GetString(Buffer, lineStart, prev - lineStart);
				lineStart = i + 1;
				if (headerLine.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
				{
					Match match = Regex.Match(headerLine, "\\d+");
					if (match != Match.Empty)
					{
						frameLength = int.Parse(match.Value);
					}
				}
				if (headerLine.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
				{
					Match dataLenMatch = Regex.Match(headerLine, "\\d+");
					if (dataLenMatch != Match.Empty)
					{
						frameLength = int.Parse(dataLenMatch.Value);
					}
				}
				if (headerLine.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
				{
					string[] parts = headerLine.Split(new char[1] { ':' });
					if (parts.Length > 1)
					{
						contentType = parts[1].Trim();
					}
				}
				// A blank line ends the header only after a length above 0 was seen, so a blank
				// line before any length, such as one left after a previous payload, is passed
				// over.
				headerFound = headerLine == "" && frameLength > 0;
			}
			prev = i;
		}
		if (headerFound)
		{
			// The for step runs after headerFound is set, so i is one past the blank line's LF.
			FrameStart = i;
			AvailableBytes = BufferEnd - FrameStart;
		}
		else
		{
			// FrameStart is not moved here, so the next call rescans the same lines once more data
			// has arrived.
			frameLength = -1;
		}
		return headerFound;
	}

	public override byte[] ReadSegment()
	{
		byte[] frame = null;
		frameLength = -1;
		contentType = string.Empty;
		while (frame == null)
		{
			if (AvailableBytes >= frameLength && headerParsed)
			{
				frame = new byte[frameLength];
				System.Buffer.BlockCopy(Buffer, FrameStart, frame, 0, frameLength);
				FrameStart += frameLength;
				AvailableBytes = BufferEnd - FrameStart;
				headerParsed = false;
				return frame;
			}
			if (AvailableBytes > HeaderProbeLength && !headerParsed)
			{
				headerParsed = TryParseHeader();
			}
			if (headerParsed && AvailableBytes >= frameLength)
			{
				continue;
			}
			// With under 102400 bytes of tail space left, unconsumed bytes move to index 0 so
			// ReadMore can reuse the freed front instead of growing.
			if (BufferCapacity - BufferEnd < 102400)
			{
				if (AvailableBytes != 0 && FrameStart != 0)
				{
					if (AvailableBytes + FrameStart <= Buffer.Length)
					{
						System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, AvailableBytes);
					}
					else
					{
						throw new Exception("Ошибка: " + AvailableBytes + " + " + FrameStart + " > " + Buffer.Length);
					}
				}
				FrameStart = 0;
				BufferEnd = AvailableBytes;
			}
			if (ReadMore(102400) == 0)
			{
				return null;
			}
		}
		return frame;
	}
}
