/*
 * Splits a byte stream into packets and reports each video payload to a callback with a code and a
 * timestamp. Parse reads into the inherited Buffer in chunks of up to 102400 bytes. It
 * reinterprets the bytes at StartOffset as a PackedRecordHeader and picks a branch from the two
 * flag bytes. Packets flagged 0x32/0x36 are reported, packets flagged 0x44/0x56 are skipped, and
 * anything else starts a search for the next 0x32 0x36 pair. StartOffset, DataEnd and Count are
 * shared state; Count is kept equal to DataEnd minus StartOffset after each move.
 */
using System;
using System.IO;

using Basic;
using Basic.Parsing.TransportLevel;
using Basic.Data;

using ByteSequenceSearch = ByteSearch;

public class StreamPacketParser : FrameParserBase
{
	/// <summary>
	/// Receives the payload chunk, the header's FirstCode and the packet timestamp.
	/// </summary>
	Action<ByteDataChunk, int, DateTime> _frameReceived;
	/// <summary>
	/// A header is only read once at least this many bytes are buffered.
	/// </summary>
	private const int MinimalPacketSize = 56;

	public override ParserType ParserType { get { return ParserType.ByteCustom; } }

	public StreamPacketParser(Stream b, Action<ByteDataChunk, int, DateTime> c)
	{
		InputStream = b;
		RequiredLength = MinimalPacketSize;
		_frameReceived = c;
	}

	private bool IsPacketLengthInRange(int length)
	{
		// Keeps a packet small enough that one more 102400-byte read still fits in the buffer.
		return length > 0 && length <= BufferCapacity - 102400;
	}

	public void Parse()
	{
		var num = -1;
		// The outer loop ends when the stream returns no bytes.
		while ((num = InputStream.Read(Buffer, DataEnd, 102400)) > 0)
		{
			DataEnd += num;
			Count = DataEnd - StartOffset;

			if (num <= 0) throw new Exception("Ошибка чтения из сокета 1");
			while (Count >= RequiredLength)
			{
				PackedRecordHeader headerVideoPacket;
				unsafe
				{
					fixed (byte* dataPtr = Buffer)
					{
						// Copies the bytes at StartOffset into the header struct without any
						// per-field parsing.
						headerVideoPacket = *(PackedRecordHeader*)(dataPtr + StartOffset);
					}
				}
				if (headerVideoPacket.SecondFlag == 0x32 && headerVideoPacket.ThirdFlag == 0x36
					&& (!IsPacketLengthInRange(headerVideoPacket.FirstCount)
						|| headerVideoPacket.ThirdLength < 0
						|| headerVideoPacket.ThirdLength > headerVideoPacket.FirstCount))
				{
					// A bad length or payload size means this was a false match, so two bytes are
					// skipped and the search goes on.
					StartOffset += 2;
					Count = DataEnd - StartOffset;
				}
				else if (headerVideoPacket.SecondFlag == 0x32 && headerVideoPacket.ThirdFlag == 0x36)
				{
					// Before each read, unread bytes move to the buffer start if less than one
					// read's worth of space is left.
					while (Count < headerVideoPacket.FirstCount)
					{
						if (BufferCapacity - DataEnd < 102400)
						{
							System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, Count);
							StartOffset = 0;
							DataEnd = Count;
						}
						ReadFromStream(102400);
					}
					
					StartOffset += headerVideoPacket.FirstCount;

					//количество данных в буфере для обработки.
					Count = DataEnd - StartOffset;
					
					// The payload is the last ThirdLength bytes of the packet; with FirstCount
					// 1000, ThirdLength 900 and StartOffset 0, it starts at 100.
					DataChunk.BeginOffset = StartOffset - headerVideoPacket.ThirdLength;
					DataChunk.Length = headerVideoPacket.ThirdLength;

					var lg = new DateTime(1970, 1, 1);
					lg = lg.AddSeconds(headerVideoPacket.FirstOffset);
					// FirstOffset is seconds since 1970 and SecondOffset divided by 1000 adds
					// milliseconds, so 10 and 250000 give 10.25 s. ToUniversalTime then treats
					// this Unspecified value as local time.
					lg = lg.AddMilliseconds(headerVideoPacket.SecondOffset / 1000);

					_frameReceived(DataChunk, (int)headerVideoPacket.FirstCode, lg.ToUniversalTime());
				}
				else if (headerVideoPacket.SecondFlag == 0x44 && headerVideoPacket.ThirdFlag == 0x56)
				{
					if (Count >= 7)
					{
						// The length is big-endian in bytes 6 and 7, so 0x01 0x00 gives 256.
						var dataLength = ((int)Buffer[StartOffset + 6] << 8) | ((int)Buffer[StartOffset + 7]);

						if (!IsPacketLengthInRange(dataLength))
						{
							StartOffset += 1;
							Count = DataEnd - StartOffset;
						}
						else
						{
							while (Count < dataLength)
							{
								if (BufferCapacity - DataEnd < 102400)
								{
									System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, Count);
									StartOffset = 0;
									DataEnd = Count;
								}
								ReadFromStream(102400);
							}

							StartOffset += dataLength;

							//количество данных в буфере для обработки.
							Count = DataEnd - StartOffset;
						}
					}
				}
				else
				{
					var headerBytes = new byte[2] { 0x32, 0x36 };
					var idx = ByteSequenceSearch.IndexOfSequence(Buffer, headerBytes, StartOffset, Count);
					if (idx != -1)
					{
						// The new start is one byte before the matched pair, and the flag check at
						// the loop top reads from there.
						StartOffset = idx - 1;
						Count = DataEnd - StartOffset;
					}
					else
					{
						bool iFound = false;

						// The last two bytes are kept so that a pair split across two reads can
						// still be found.
						System.Buffer.BlockCopy(Buffer, DataEnd - headerBytes.Length, Buffer, 0, headerBytes.Length);
						StartOffset = 0;
						DataEnd = Count = headerBytes.Length;

						while (!iFound && (BufferCapacity - DataEnd) >= 102400)
						{
							num = InputStream.Read(Buffer, DataEnd, 102400);
							if (num <= 0)
								break;
							DataEnd += num;
							Count = DataEnd - StartOffset;

							idx = ByteSequenceSearch.IndexOfSequence(Buffer, headerBytes, StartOffset, Count);
							if (idx != -1)
							{
								StartOffset = idx - 1;
								Count = DataEnd - StartOffset;
								iFound = true;
							}
						}

						// No header was found before the buffer filled or the stream ended.
						if (!iFound) throw new Exception("Не найден следующий пакет.");
					}
				}

				
				// The leftover bytes move to the buffer start and more is read until a full header
				// fits.
				if (Count < RequiredLength)
				{
					if (Count != 0) System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, Count);

					StartOffset = 0;
					DataEnd = Count;

					ReadFromStream(102400);
				}
			}
		}
	}
}
