/*
 * Splits a stream into frames lying between a start marker and an end marker, returning each as a
 * new array. GetPendingFrame alternates between the two searches in the inherited buffer and keeps
 * its search state in fields across calls. The Border setting decides which markers are copied
 * into the frame. When too few unsearched bytes remain, the buffer is compacted if nearly full and
 * more is read.
 */
using System;
using MideDor.DevCon.CALLEVEL.Basic.Parser;

public class DelimitedBlockReader: FrameBuffer
{
	protected byte[] StartMarker;
	protected byte[] EndMarker;
	protected IncomingBorder Border;

	protected bool SearchingStart;
	protected bool SearchingEnd;

	protected int StartIndex;
	protected int EndIndex;

	public DelimitedBlockReader(
		System.IO.Stream stream, 
		byte[] delimiter, 
		byte[] signature, 
		IncomingBorder incomingDelimiterBorder
		): base(stream)
	{
		// Searching runs only while more unsearched bytes remain than the longer marker's length.
		ReservedBytes = Math.Max(delimiter.Length, signature.Length);

		StartMarker = delimiter;
		EndMarker = signature;
		this.Border = incomingDelimiterBorder;

		SearchingStart = true;
		SearchingEnd = false;

		StartIndex = -1;
		EndIndex = -1;
	}

	public override byte[] GetPendingFrame()
	{
                byte[] result = null;

		// Set when the end search fails, so compaction below resumes the end search at the buffer
		// tail.
		bool is_copy_request_need_check = false;

		while (result==null)
		{
			if (LastReadCount > ReservedBytes)
			{
				if (SearchingStart)
				{
					StartIndex = ByteSearch.IndexOf2(Buffer, StartMarker, BaseOffset, LastReadCount);
					if (StartIndex == -1)
					{
						// Keeps the last marker-length bytes for the next search, so a start
						// marker split across two reads is still found.
						BaseOffset = WriteOffset - StartMarker.Length;
						LastReadCount = WriteOffset - BaseOffset;
					}
					else
					{
						// A start marker ending exactly at the write position is moved to the
						// buffer front, freeing the rest for the frame.
						if (StartIndex + StartMarker.Length == WriteOffset)
						{
							System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, StartMarker.Length);
							StartIndex = 0;
							WriteOffset = StartMarker.Length;
						}

						BaseOffset = StartIndex + StartMarker.Length;
						LastReadCount = WriteOffset - BaseOffset;

						SearchingStart = false;
						SearchingEnd = true;

						continue;
					}
				}

				if (SearchingEnd)
				{
					EndIndex = ByteSearch.IndexOf2(Buffer, EndMarker, BaseOffset, LastReadCount);

					if (EndIndex == -1)
					{
						BaseOffset = WriteOffset - EndMarker.Length;
						LastReadCount = WriteOffset - BaseOffset;

						is_copy_request_need_check = true;
					}
					else
					{
						// The next start search begins at the end marker itself, so those bytes
						// can also open the following frame.
						BaseOffset = EndIndex;
						LastReadCount = WriteOffset - BaseOffset;

						SearchingStart = true;
						SearchingEnd = false;

						/* поиск завершен. Что вставлять? */
						int chunkLength;
						// Example with StartIndex 10, a 2-byte start marker, EndIndex 20 and a
						// 3-byte end marker: NoBorders copies 8 bytes from 12, First 10 from 10,
						// Last 11 from 12, Both 13 from 10.
						switch (Border)
						{
							case IncomingBorder.NoBorders:
								chunkLength = EndIndex - (StartIndex + StartMarker.Length);
								result = new byte[chunkLength];
								// System.Buffer is written in full because Buffer here names the
								// inherited array.
								System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, result, 0, chunkLength);
								break;
							case IncomingBorder.First:
								chunkLength = EndIndex - StartIndex;
								result = new byte[chunkLength];
								System.Buffer.BlockCopy(Buffer, StartIndex, result, 0, chunkLength);
								break;
							case IncomingBorder.Last:
								chunkLength = 
									EndIndex + 
									EndMarker.Length - 
									(StartIndex + StartMarker.Length);
								result = new byte[chunkLength];
								System.Buffer.BlockCopy(Buffer, 
									StartIndex + StartMarker.Length, 
									result, 0, chunkLength);
								break;
							case IncomingBorder.Both:
								chunkLength =
									EndIndex +
									EndMarker.Length -
									StartIndex;
								result = new byte[chunkLength];
								System.Buffer.BlockCopy(Buffer, StartIndex, result, 0, chunkLength);
								break;									
						}

						StartIndex = EndIndex = -1; // не забудем подготовиться к следующему циклу

						break;
					}
				}
			}

			/* 
			 *  задача копирования остатка из буфера чтения в преамбулу разделителя.
			 * 
			 *  цель:
			 *  	защита от переполнения
			 * 
			 * 	манипулируем с буфером чтения.
			 * 		есть 3 сценария.
			 * 		сценарий чтения разделителя,
			 * 		сценарий чтения подписи,
			 * 		сценарий упора в конец буфера, но разделитель или подпись не найдены
			 * 
			 *      МЫ ОГРАНИЧИВАЕМ РАЗМЕР МАССИВА ДО ПЕРВОНАЧАЛЬНОГО РАЗМЕРА
			 * 
			 * */
			if (LastReadCount <= ReservedBytes)
			{
				// With a start found and under 100 bytes free, the partial frame is shifted to the
				// front instead of growing the array.
				if (StartIndex > 0 && BufferCapacity - WriteOffset < 100)
				{
					System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, WriteOffset - StartIndex);
					WriteOffset -= StartIndex;
					StartIndex = 0;

					if (is_copy_request_need_check)
					{
						BaseOffset = WriteOffset - EndMarker.Length;
					}
					else
					{
						// Without a failed end search, the end search restarts right after the
						// moved start marker.
						BaseOffset = StartMarker.Length;
					}
					LastReadCount = WriteOffset - BaseOffset;

					is_copy_request_need_check = false;
				}
				if (StartIndex == -1 && BufferCapacity - WriteOffset < 100)
				{
					// With no start found, only the unsearched tail from BaseOffset is kept.
					System.Buffer.BlockCopy(Buffer, BaseOffset, Buffer, 0, WriteOffset - BaseOffset);
					WriteOffset -= BaseOffset;
					BaseOffset = 0;

					LastReadCount = WriteOffset - BaseOffset;
				}

				// A read of zero or less ends the loop, and null is returned if no frame was
				// completed.
				if (ReadFromStream(100) <= 0)
				{
					break;
				}
			}
		}

		return result;
	}
}
