/*
 * Cuts frames out of a byte stream by finding a start marker and then an end marker in the shared
 * buffer, and returns the bytes between them with the markers kept or dropped as Border selects.
 * searchingStart and searchingEnd flip each time a marker is found. StartIndex, EndIndex and the
 * base offsets carry the scan position between passes. When the unscanned span gets too small, the
 * buffer is compacted and refilled until a frame is complete or the stream ends.
 */
#pragma warning disable 0108
using System;
using System.IO;
using MideDor.MimeNo.GallaDor.Basic;

public class BorderedFrameReader3 : FrameReaderBase
{
	protected byte[] StartMarker;
	protected byte[] EndMarker;
	protected MideDor.MimeNo.GallaDor.Basic.Parser.IncomingBorder Border;
	protected bool searchingStart;
	protected bool searchingEnd;
	protected int StartIndex;
	protected int EndIndex;

	public BorderedFrameReader3(Stream source, byte[] startMarker, byte[] endMarker, MideDor.MimeNo.GallaDor.Basic.Parser.IncomingBorder border) : base(source)
	{
		// MarkerLength is the longer marker, so the marker-sized tail kept after a failed search
		// never exceeds it and the refill branch below is reached.
		MarkerLength = Math.Max(startMarker.Length, endMarker.Length);
		StartMarker = startMarker;
		EndMarker = endMarker;
		Border = border;
		searchingStart = true;
		searchingEnd = false;
		StartIndex = -1;
		EndIndex = -1;
	}

	public override byte[] ReadFrame()
	{
		byte[] frame = null;
		bool endPending = false;

		while (frame == null)
		{
			if (AvailableBytes > MarkerLength)
			{
				if (searchingStart)
				{
					StartIndex = ByteSearch.IndexOf2(Buffer, StartMarker, ReadOffset, AvailableBytes);
					
					if (StartIndex == -1)
					{
						// No start marker, so only the last StartMarker.Length bytes are kept for
						// the next scan and a marker split across two reads can still match.
						ReadOffset = WriteOffset - StartMarker.Length;
						AvailableBytes = WriteOffset - ReadOffset;
					}
					else
					{
						// Смещаем начало кадра в 0-индекс массива и обрезаем лишнее
						if (StartIndex + StartMarker.Length == WriteOffset)
						{
							System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, StartMarker.Length);
							StartIndex = 0;
							WriteOffset = StartMarker.Length;
						}
						
						ReadOffset = StartIndex + StartMarker.Length;
						AvailableBytes = WriteOffset - ReadOffset;
						searchingStart = false;
						searchingEnd = true;
						continue;
					}
				}

				if (searchingEnd)
				{
					EndIndex = ByteSearch.IndexOf2(Buffer, EndMarker, ReadOffset, AvailableBytes);

					if (EndIndex == -1)
					{
						ReadOffset = WriteOffset - EndMarker.Length;
						AvailableBytes = WriteOffset - ReadOffset;
						endPending = true;
					}
					else
					{
						// The next start search resumes at the end marker itself, so one marker
						// can both close this frame and open the next.
						ReadOffset = EndIndex;
						AvailableBytes = WriteOffset - ReadOffset;
						searchingStart = true;
						searchingEnd = false;
						int length;
						// With StartIndex 10, EndIndex 50 and 2-byte markers, NoBorders copies 38
						// bytes from 12, First 40 from 10, Last 40 from 12 and Both 42 from 10.
						switch (Border)
						{
							case MideDor.MimeNo.GallaDor.Basic.Parser.IncomingBorder.NoBorders:
								length = EndIndex - (StartIndex + StartMarker.Length);
								frame = new byte[length];
								System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, frame, 0, length);
								break;
							case MideDor.MimeNo.GallaDor.Basic.Parser.IncomingBorder.First:
								length = EndIndex - StartIndex;
								frame = new byte[length];
								System.Buffer.BlockCopy(Buffer, StartIndex, frame, 0, length);
								break;
							case MideDor.MimeNo.GallaDor.Basic.Parser.IncomingBorder.Last:
								length = EndIndex + EndMarker.Length - (StartIndex + StartMarker.Length);
								frame = new byte[length];
								System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, frame, 0, length);
								break;
							case MideDor.MimeNo.GallaDor.Basic.Parser.IncomingBorder.Both:
								length = EndIndex + EndMarker.Length - StartIndex;
								frame = new byte[length];
								System.Buffer.BlockCopy(Buffer, StartIndex, frame, 0, length);
								break;
						}
						StartIndex = EndIndex = -1;
						break;
					}
				}
			}

			// Note: если с конца прочитать успели, может остаться в начале
			if (AvailableBytes <= MarkerLength)
			{
				// With under ReadChunkSize free and a frame start past index 0, the partial frame
				// moves to index 0. The scan point is then reset to the end-marker tail if this
				// call already failed an end search, or otherwise to just after the start marker.
				if (StartIndex > 0 && BufferCapacity - WriteOffset < ReadChunkSize)
				{
					System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, WriteOffset - StartIndex);
					WriteOffset -= StartIndex;
					StartIndex = 0;
					
					if (endPending)
						ReadOffset = WriteOffset - EndMarker.Length;
					else
						ReadOffset = StartMarker.Length;
					
					AvailableBytes = WriteOffset - ReadOffset;
					endPending = false;
				}

				// Note: если с начала прочитать успели, может остаться в конце
				if (StartIndex == -1 && BufferCapacity - WriteOffset < ReadChunkSize)
				{
					System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, WriteOffset - ReadOffset);
					WriteOffset -= ReadOffset;
					ReadOffset = 0;
					AvailableBytes = WriteOffset - ReadOffset;
				}

				// A read of zero or fewer bytes ends the loop with frame still null.
				if (FillBuffer(ReadChunkSize) <= 0)
					break;
			}
		}

		return frame;
	}
}
