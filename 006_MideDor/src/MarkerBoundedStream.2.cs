/*
 * Cuts a buffered byte stream into frames delimited by a start marker and an end marker. ReadFrame
 * alternates between searching for the start marker and searching for the end marker, using
 * ExpectingStart and findEndBorder as the state that persists between calls. When it finds an end
 * marker, it copies the frame, with or without each marker depending on Border. When too few bytes
 * remain, it compacts the buffer and calls FillBuffer. If FillBuffer returns zero or less before a
 * frame completes, ReadFrame returns null.
 */
#region Using directives

using System;
using System.IO;

using MideDor.DevCon.Linksys.Basic.Parser;

#endregion

/// <summary>
/// A connection stream between two borders.
/// </summary>
public class MarkerBoundedStream : FrameBufferReader2
{
	#region Variables

	protected byte[] StartMarker;
	protected byte[] EndMarker;
	protected IncomingBorder Border;
	protected bool ExpectingStart;
	protected bool findEndBorder;
	/// <summary>
	/// A value of -1 means no frame start has been located yet.
	/// </summary>
	protected int StartIndex = -1;
	protected int EndIndex = -1;

	#endregion

	#region Constructor and destructor

	public MarkerBoundedStream (Stream stream, byte[] beginBorder, byte[] endBorder, IncomingBorder incomingBorder)
		: base (stream)
	{
		// Marker searches run only while more than this many bytes are buffered.
		MinHeaderLength = Math.Max (beginBorder.Length, endBorder.Length);
		StartMarker = beginBorder;
		EndMarker = endBorder;
		Border = incomingBorder;
		ExpectingStart = true;
		findEndBorder = false;
	}

	#endregion

	#region Properties

	#endregion

	#region Public methods

	public virtual byte[] ReadFrame ()
	{
		byte[] result = null;
		bool shift = false;

		while (result == null)
		{
			if (AvailableBytes > MinHeaderLength)
			{
				if (ExpectingStart)
				{
					StartIndex = ByteSearch.IndexOf2 (Buffer, StartMarker, ReadOffset, AvailableBytes);
					if (StartIndex == -1)
					{
						// Keeps the last StartMarker.Length bytes so a marker split across reads
						// is still found. For example, with WriteOffset 100 and a 2-byte marker,
						// the next search starts at 98.
						ReadOffset = WriteOffset - StartMarker.Length;
						AvailableBytes = WriteOffset - ReadOffset;
					}
					else
					{
						// If the start marker ends exactly at the end of the buffered data, it is
						// moved to offset 0 so the frame accumulates from the buffer head.
						if (StartIndex + StartMarker.Length == WriteOffset) // Border at end
						{
							System.Buffer.BlockCopy (Buffer, StartIndex, Buffer, 0, StartMarker.Length);
							StartIndex = 0;
							WriteOffset = StartMarker.Length;
						}
						ReadOffset = StartIndex + StartMarker.Length;
						AvailableBytes = WriteOffset - ReadOffset;
						ExpectingStart = false;
						findEndBorder = true;
						continue;
					}
				}

				if (findEndBorder)
				{
					EndIndex = ByteSearch.IndexOf2 (Buffer, EndMarker, ReadOffset, AvailableBytes);
					if (EndIndex == -1)
					{
						ReadOffset = WriteOffset - EndMarker.Length;
						AvailableBytes = WriteOffset - ReadOffset;
						shift = true;
					}
					else
					{
						// ReadOffset stops at the end marker rather than past it, so the next
						// start search re-examines those bytes.
						ReadOffset = EndIndex;
						AvailableBytes = WriteOffset - ReadOffset;
						ExpectingStart = true;
						findEndBorder = false;

						int len;
						// For example, with StartIndex 10, EndIndex 30 and 2-byte markers:
						// NoBorders copies 18 bytes from 12, First copies 20 from 10, Last copies
						// 20 from 12, and Both copies 22 from 10.
						switch (Border)
						{
							case IncomingBorder.NoBorders:
								len = EndIndex -
										(StartIndex + StartMarker.Length);
								result = new byte[len];
								System.Buffer.BlockCopy (Buffer, StartIndex + StartMarker.Length, result, 0, len);
								break;
							case IncomingBorder.First:
								len = EndIndex - StartIndex;
								result = new byte[len];
								System.Buffer.BlockCopy (Buffer, StartIndex, result, 0, len);
								break;
							case IncomingBorder.Last:
								len = EndIndex + EndMarker.Length -
										(StartIndex + StartMarker.Length);
								result = new byte[len];
								System.Buffer.BlockCopy (Buffer, StartIndex + StartMarker.Length, result, 0, len);
								break;
							case IncomingBorder.Both:
								len = EndIndex + EndMarker.Length - StartIndex;
								result = new byte[len];
								System.Buffer.BlockCopy (Buffer, StartIndex, result, 0, len);
								break;
						}

						// After the reset, the compaction step treats the buffer as having no
						// frame in progress.
						StartIndex = EndIndex = -1;
						break;
					}
				}
			}

			if (AvailableBytes <= MinHeaderLength)
			{
				// Not enough room left for another chunk: move the started frame to the buffer head
				if (StartIndex > 0 &&
					BufferCapacity - WriteOffset < ReadChunkSize) 
				{
					System.Buffer.BlockCopy (Buffer, StartIndex, Buffer, 0, WriteOffset - StartIndex);
					WriteOffset -= StartIndex;
					StartIndex = 0;
					// If the end search was in progress, it resumes over the last EndMarker.Length
					// bytes; otherwise it resumes just after the relocated start marker.
					if (shift)
						ReadOffset = WriteOffset - EndMarker.Length;
					else
						ReadOffset = StartMarker.Length;
					AvailableBytes = WriteOffset - ReadOffset;
					shift = false;
				}
				// No frame start found yet: move the unread tail to the buffer head
				if (StartIndex == -1 &&
					BufferCapacity - WriteOffset < ReadChunkSize) 
				{
					// Discards the bytes already consumed so that new reads fit at the end.
					System.Buffer.BlockCopy (Buffer, ReadOffset, Buffer, 0, WriteOffset - ReadOffset);
					WriteOffset -= ReadOffset;
					ReadOffset = 0;
					AvailableBytes = WriteOffset - ReadOffset;
				}
				
				if (FillBuffer (ReadChunkSize) <= 0)
					break;
			}
		}

		return result;
	}

	#endregion
}
