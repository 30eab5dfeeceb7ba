/*
 * Splits a byte stream into frames in two ways, both built on the shared buffer of
 * BufferedFrameReader3. HeaderParsingStream reads CRLF-terminated text headers, takes the payload
 * length from a Content-Length or DataLen line, and returns that many bytes after the blank line.
 * BorderedStreamReader returns the bytes between a start marker and an end marker, keeping or
 * dropping the markers as its IncomingBorder value says. Both track unread data through
 * FrameStart, BufferEnd and LastReadCount, which must be updated together. Before a read, each
 * slides unread bytes to the buffer front when free space drops below ReadChunkSize.
 */
using MideDor.DevCon.Vivotek.Basic.Parser;

public class HeaderParsingStream : BufferedFrameReader3
{
    /// <summary>
    /// Set once SetRange has parsed a complete header block; while true, FrameStart points at the
    /// payload and _contentLength holds its size.
    /// </summary>
    private bool _headerFound;
    private string _contentType;
    private int _contentLength;

    public HeaderParsingStream(System.IO.Stream EthernetStream)
		: base (EthernetStream)
	{
		// No header parse is tried until more unread bytes are buffered than the length of the
		// name Content-Length, which is 14.
		PendingBytes = "Content-Length".Length;
		_headerFound = false;
		// -1 marks that no payload length is known yet.
		_contentLength = -1;
        _contentType = string.Empty;
    }

	/// <summary>
	/// Scans unread bytes from FrameStart for CRLF-terminated lines. headerOffset trails
	/// contLenOffset by one byte, so each step checks for a CR at the previous byte followed by an
	/// LF at the current one, and curOffset marks where the current line began. The scan succeeds
	/// only on an empty line after a positive length was read, so a blank line seen before any
	/// length does not stop it. On failure FrameStart is untouched, and the whole block is parsed
	/// again once more data arrives.
	/// </summary>
	private bool SetRange()
	{
		bool res = false;
        int headerOffset = FrameStart;
        int curOffset = headerOffset;

        for (int contLenOffset = headerOffset + 1;
            (res == false) && (contLenOffset < BufferEnd); contLenOffset++)
        {
            if (buffer[headerOffset] == 0x0d && buffer[contLenOffset] == 0x0a)
            {
                string headerString = System.Text.Encoding.ASCII.GetString(
                    buffer, curOffset, headerOffset - curOffset);
                curOffset = contLenOffset + 1;

                headerString.ToLower();

                // Takes the first digit run anywhere in the line, so "Content-Length: 1234" gives
                // 1234; a run too large for int makes int.Parse throw.
                if (headerString.StartsWith("content-length", System.StringComparison.OrdinalIgnoreCase))
                {
                    System.Text.RegularExpressions.Match contentLenMatch = System.Text.RegularExpressions
                        .Regex.Match(headerString, @"\d+");
                    if (contentLenMatch != System.Text.RegularExpressions.Match.Empty)
                    {
                        _contentLength = int.Parse(contentLenMatch.Value);
                    }
                }
                // DataLen lines set the same length, and a later length line overwrites an earlier
                // one.
                if (headerString.StartsWith("DataLen", System.StringComparison.OrdinalIgnoreCase))
                {
                    System.Text.RegularExpressions.Match contentLenMatch = System.Text.RegularExpressions
                        .Regex.Match(headerString, @"\d+");
                    if (contentLenMatch != System.Text.RegularExpressions.Match.Empty)
                    {
                        _contentLength = int.Parse(contentLenMatch.Value);
                    }
                }
                if (headerString.StartsWith("content-type", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Only the text between the first and second colon is kept, so "Content-Type:
                    // image/jpeg" gives "image/jpeg".
                    string[] contentLenRanges = headerString.Split(new char[] { ':' });
                    if (contentLenRanges.Length > 1)
                    {
                        _contentType = contentLenRanges[1].Trim();
                    }
                }
                res = (headerString == "") && (_contentLength > 0);
            }
            headerOffset = contLenOffset;
        }

		if (res)
		{
			// FrameStart moves just past the LF of the blank line, which is the first payload
			// byte.
			FrameStart = curOffset;
			LastReadCount = BufferEnd - FrameStart;
		}
		else
		{
			// Resetting keeps ReadNextFrame from using a length taken from an incomplete header
			// block.
			_contentLength = -1;
		}
		
		return res;
	}

	/// <summary>
	/// Loops until a full payload is buffered: it parses the headers once enough bytes are unread,
	/// then keeps reading until LastReadCount reaches the length. Returns null when ReadBytes
	/// returns zero, dropping any partial frame; PayloadLength and ContentType describe the last
	/// frame returned.
	/// </summary>
	public override byte[] ReadNextFrame()
	{
		byte[] framePackage = null;
		_contentLength = -1;
        _contentType = string.Empty;

        while (framePackage == null)
		{
			if ((LastReadCount >= _contentLength) && _headerFound)
			{
				framePackage = new byte[_contentLength];
				System.Buffer.BlockCopy(
					buffer, FrameStart,
					framePackage, 0, _contentLength);
				
                // Bytes after the payload stay buffered as the start of the next header block.
                FrameStart += _contentLength;
                LastReadCount = BufferEnd - FrameStart;
                _headerFound = false;

                return framePackage;
            }
			
			if ((LastReadCount > PendingBytes) && (! _headerFound))
			{
				_headerFound = SetRange();
			}

			if ((! _headerFound) || (LastReadCount < _contentLength))
			{
				// Compaction runs only when fewer than ReadChunkSize bytes of room remain past
				// BufferEnd; for example, with FrameStart at 900 and 100 unread bytes, those bytes
				// move to offset 0 and BufferEnd becomes 100.
				if ((BufferCapacity - BufferEnd) < ReadChunkSize)
				{
					// Nothing needs copying when no bytes are unread or they already start at
					// offset 0.
					if ((LastReadCount != 0) && (FrameStart != 0))
					{
						if ((LastReadCount + FrameStart) <= buffer.Length)
						{ 
							System.Buffer.BlockCopy(
								buffer, FrameStart, buffer, 0,					
								LastReadCount);
						}
						else
						{
							throw new System.Exception("Ошибка: " + LastReadCount.ToString() + " + " 
								+ FrameStart.ToString() + " > " + buffer.Length.ToString());
						}
					}

					FrameStart = 0;
					BufferEnd = LastReadCount;

				}

				if (ReadBytes(ReadChunkSize) == 0)
				{
					return null;
				}
			}

		}			

		return framePackage;
	}

    public int PayloadLength
    {
        get { return _contentLength; }        
    }

    public string ContentType
    {
        get { return _contentType; }
    }
}

public class BorderedStreamReader : BufferedFrameReader3
{
	protected byte[] StartMarker;
	protected byte[] EndMarker;
    /// <summary>
    /// Chooses whether the start marker, the end marker, both or neither are included in each
    /// returned frame.
    /// </summary>
    protected IncomingBorder Border;

	/// <summary>
	/// searchingStart and _lockPackageBeginOffset flip as a pair: the first means a start marker is
	/// sought, the second that one is held in startPosition and the end marker is sought.
	/// </summary>
	protected bool searchingStart;
    protected bool _lockPackageBeginOffset;
                       
	protected int startPosition;
	protected int endPosition;

    public BorderedStreamReader(System.IO.Stream EthernetStream, byte[] first, byte[] second, IncomingBorder third)
		: base(EthernetStream)
    {
        // Searches run only when more unread bytes are buffered than the longer marker.
        PendingBytes = System.Math.Max(first.Length, second.Length);
        StartMarker = first;
        EndMarker = second;
        Border = third;


        searchingStart = true;
        _lockPackageBeginOffset = false;
        startPosition = -1;
        endPosition = -1;
	}

    public override byte[] ReadNextFrame()
	{
        byte[] framePackage = null;
        // Set when an end search fails, so a later compaction puts FrameStart back on the kept
        // tail instead of just past the start marker.
        bool packageBeginBrdExcluded = false;

        while (framePackage == null)
        {
            if (LastReadCount > PendingBytes)
            {
                if (searchingStart)
                {
                    startPosition =
                        ByteSearch.IndexOf(buffer, StartMarker, FrameStart, LastReadCount);
                    if (startPosition == -1)
                    {
                        // Keeping the last StartMarker.Length bytes lets a marker split across two
                        // reads be found once the rest arrives.
                        FrameStart = BufferEnd - StartMarker.Length;
                        LastReadCount = BufferEnd - FrameStart;
                    }
                    else
                    {
                        // A marker at the very end of the data is moved to offset 0, so the buffer
                        // starts with it.
                        if ((startPosition + StartMarker.Length) == BufferEnd)
                        {
                            System.Buffer.BlockCopy(buffer, startPosition,
                                buffer, 0, StartMarker.Length);

                            startPosition = 0;
                            BufferEnd = StartMarker.Length;
                        }

                        FrameStart = startPosition + StartMarker.Length;
                        LastReadCount = BufferEnd - FrameStart;

                        searchingStart = false;
                        _lockPackageBeginOffset = true;
                        // Re-entering the loop means the end search runs only if enough bytes
                        // follow the marker.
                        continue;
                    }
                }

                if (_lockPackageBeginOffset)
                {
                    endPosition =
                        ByteSearch.IndexOf(buffer, EndMarker, FrameStart, LastReadCount);

                    if (endPosition == -1)
                    {
                        // As in the start search, the tail is kept so an end marker split across
                        // reads is still matched after the next read.
                        FrameStart = BufferEnd - EndMarker.Length;
                        LastReadCount = BufferEnd - FrameStart;
                        packageBeginBrdExcluded = true;
                    }
                    else
                    {
                        // FrameStart stays on the end marker rather than moving past it, so the
                        // next start search begins there.
                        FrameStart = endPosition;
                        LastReadCount = BufferEnd - FrameStart;

                        searchingStart = true;
                        _lockPackageBeginOffset = false;

                        int framePackageSizeByte;

                        // With the start at 10, a 2-byte start marker, the end at 30 and a 2-byte
                        // end marker: NoBorders copies 18 bytes from 12, First copies 20 from 10,
                        // Last copies 20 from 12 and Both copies 22 from 10.
                        switch (Border)  
                        {
                            case IncomingBorder.NoBorders:
                                framePackageSizeByte = endPosition - (startPosition + StartMarker.Length);
                                framePackage = new byte[framePackageSizeByte];
                                System.Buffer.BlockCopy(buffer, startPosition + StartMarker.Length,
                                    framePackage, 0, framePackageSizeByte);
                                break;
                            case IncomingBorder.First:
                                framePackageSizeByte = endPosition - startPosition;
                                framePackage = new byte[framePackageSizeByte];
                                System.Buffer.BlockCopy(buffer, startPosition,
                                    framePackage, 0, framePackageSizeByte);
                                break;
                            case IncomingBorder.Last:
                                framePackageSizeByte = endPosition + EndMarker.Length 
                                    - (startPosition + StartMarker.Length);
                                framePackage = new byte[framePackageSizeByte];
                                System.Buffer.BlockCopy(buffer, startPosition + StartMarker.Length,
                                    framePackage, 0, framePackageSizeByte );
                                break;
                            case IncomingBorder.Both:
                                framePackageSizeByte = endPosition + EndMarker.Length - startPosition;
                                framePackage = new byte[framePackageSizeByte];
                                System.Buffer.BlockCopy(buffer, startPosition,
                                    framePackage, 0, framePackageSizeByte);
                                break;
                        }

                        startPosition = endPosition = -1;

                        break;
                    }
                }
            }      
            
            if (LastReadCount <= PendingBytes)
            {
                // While a frame is open, compaction moves data from startPosition rather than
                // FrameStart, so the start marker and the frame bytes survive. FrameStart is then
                // set past the start marker, or onto the kept tail if an end search already
                // failed.
                if ((startPosition > 0) && ((BufferCapacity - BufferEnd) < ReadChunkSize))
                {
                    System.Buffer.BlockCopy(buffer, startPosition, buffer, 0,
                        BufferEnd - startPosition);

                    BufferEnd -= startPosition;
                    startPosition = 0;

                    if (packageBeginBrdExcluded)
                    {
                        FrameStart = BufferEnd - EndMarker.Length;
                    }
                    else
                    {
                        FrameStart = StartMarker.Length;
                    }
                    
                    LastReadCount = BufferEnd - FrameStart;
                    packageBeginBrdExcluded = false;
                }

                // With no frame open, only the unread bytes from FrameStart are kept.
                if (((startPosition == -1) && ((BufferCapacity - BufferEnd) < ReadChunkSize)))
                {
                    System.Buffer.BlockCopy(buffer, FrameStart, buffer, 0,
                        BufferEnd - FrameStart);

                    BufferEnd -= FrameStart;
                    FrameStart = 0;
                    LastReadCount = BufferEnd - FrameStart;                    
                }
           
                // A read of zero or less ends the loop and returns null, dropping any partial
                // frame.
                if (ReadBytes(ReadChunkSize) <= 0)
                {
                    break;
                }
            }  
        }

        return framePackage;
	}
}
