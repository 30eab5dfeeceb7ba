/*
 * Cuts frames out of a stream in which each frame's body is preceded by ASCII header lines ending
 * in CR LF. A Content-Length or DataLen line gives the body size, and a blank line ends the
 * header. GetFrameBytes loops over the shared buffer positions. It parses the header once enough
 * bytes are buffered, waits until the whole body is present, then copies the body out and moves
 * ReadPosition past it. ParseHeader leaves ReadPosition at the first body byte, so it must succeed
 * before any copy. The last parsed size and type stay readable through the properties.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;
using MacroscopSDK;
using Gardalor.SystemControl;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;

public class ContentLengthFrameReader2 : RtpFrameBuffer2
{
	/// <summary>
	/// True between a successful ParseHeader and the copy of that frame's body, so that a later
	/// loop pass does not parse the body as a header.
	/// </summary>
	private bool mHeaderCompleted;
	private string mContentType;
	private int mContentSize;
	
	public ContentLengthFrameReader2(Stream input)
	: base(input)
	{
		// The header is not scanned until more bytes than the length of the word Content-Length
		// are buffered.
		PendingLength = "Content-Length".Length;
		mHeaderCompleted = false;
		mContentSize = -1;
		mContentType = string.Empty;
	}
	
	bool ParseHeader()
	{
		bool result = false;
		// rightBorder trails i by one byte, so the pair at rightBorder and i is tested as CR
		// followed by LF.
		int rightBorder = ReadPosition;
		int leftBorder = rightBorder;
		for(int i = rightBorder + 1; !result && i < WritePosition; i += 1)
		{
			if(buffer[rightBorder] == '\x000D' && buffer[i] == '\x000A')
			{
				// The line runs from leftBorder up to the CR. With "Content-Length: 5\r\n\r\n" the
				// CR is at 17, so the line has 17 bytes and leftBorder becomes 19. The next pair
				// gives an empty line, and the header completes with ReadPosition 21.
				string line = Encoding.ASCII.GetString(buffer, leftBorder, rightBorder - leftBorder);
				leftBorder = i + 1;
				
				line.ToLower();
				
				if(line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
				{
					Match m = Regex.Match(line, @"\d+");
					if(m != Match.Empty) {
						mContentSize = int.Parse(m.Value);
					}
				}
				if(line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
				{
					Match m = Regex.Match(line, @"\d+");
					if(m != Match.Empty) {
						mContentSize = int.Parse(m.Value);
					}
				}
				if(line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
				{
					// Only the text between the first and second colon is kept as the type.
					string[] p = line.Split(new char[]{':'});
					if(p.Length > 1) {
						mContentType = p[1].Trim();
					}
				}
				
				// A header with a length of zero or none never counts as complete, even after the
				// blank line.
				result = (line == string.Empty && mContentSize > 0);
			}
			rightBorder = i;
		}
		
		if(result)
		{
			ReadPosition = leftBorder;
			BytesAvailable = WritePosition - ReadPosition;
		}
		else
		{
			// On failure ReadPosition is left alone, so the next attempt rescans the same header
			// from its start.
			mContentSize = -1;
		}
		
		return result;
	}
	
	public override byte[] GetFrameBytes()
	{
		byte[] result = null;
		mContentSize = -1;
		mContentType = string.Empty;
		while(result == null)
		{
			// On the first pass mHeaderCompleted is false, so the reset size of -1 is never used
			// for a copy.
			if(BytesAvailable >= mContentSize && mHeaderCompleted)
			{
				result = new byte[mContentSize];
				Buffer.BlockCopy(buffer, ReadPosition, result, 0, mContentSize);
				ReadPosition += mContentSize;
				BytesAvailable = WritePosition - ReadPosition;
				mHeaderCompleted = false;
				
				return result;
			}
			
			if(BytesAvailable > PendingLength && !mHeaderCompleted)
				mHeaderCompleted = ParseHeader();
			
			// A body larger than the whole buffer could never be gathered, so the frame is
			// abandoned with an exception.
			if(mHeaderCompleted && mContentSize > BufferSize)
			{
				mHeaderCompleted = false;
				throw new Exception("Ошибка: Content-Length " + mContentSize.ToString() + " > " + BufferSize.ToString());
			}
			
			if(!mHeaderCompleted || BytesAvailable < mContentSize)
			{
				// When less than a chunk of space remains after WritePosition, the unread bytes
				// are moved to the buffer start before reading.
				if(BufferSize - WritePosition < ReadChunkSize)
				{
					if(BytesAvailable != 0 && ReadPosition != 0)
					{
						if(BytesAvailable + ReadPosition <= buffer.Length)
							Buffer.BlockCopy(buffer, ReadPosition, buffer, 0, BytesAvailable);
						else
							throw new Exception("Ошибка: " + BytesAvailable.ToString() + " + " + ReadPosition.ToString() + " > " + buffer.Length.ToString());
					}
					ReadPosition = 0;
					WritePosition = BytesAvailable;
				}
				
				// A read of zero bytes ends the stream, and the partial frame is dropped.
				if(ReadChunk(ReadChunkSize) == 0)
				{
					return null;
				}
			}
		}
		
		return result;
	}
	
	public int ContentLength {
		get {
			return mContentSize;
		}
	}
	
	public string ContentType {
		get {
			return mContentType;
		}
	}
}
