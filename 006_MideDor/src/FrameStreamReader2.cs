/*
 * Reads a byte stream into the inherited buffer and splits it into frames marked by a start
 * signature. Each pass reads a chunk. Then, while at least LastFrameSize bytes are unread, the
 * header-reader callback returns a BorderMatch. If its Data equals the signature, the method reads
 * until match.Position bytes are present, skips to the payload and passes Buffer, offset,
 * match.Count and match.Delimiter to the frame callback. Otherwise it searches ahead for the
 * signature to resynchronise. Unread bytes are moved to the buffer start after each pass.
 */
using System;
using System.IO;
using System.Threading;

public class FrameStreamReader2 : FrameBufferReader
{
	private byte[] _signGKSKFBinStart;

	private Func<byte[], int, int, BorderMatch> _itsHeaderReader;

	private Action<byte[], int, int, byte> _onFrame;
	public FrameStreamReader2(Stream readStream, Func<byte[], int, int, BorderMatch> ihr, Action<byte[], int, int, byte> of, int packetHeaderLength, byte[] signGKSKFBinStart)
		: base(readStream)
	{
		_itsHeaderReader = ihr;
		_onFrame = of;
		// LastFrameSize holds the header length, the minimum byte count the header reader is
		// called with.
		LastFrameSize = packetHeaderLength;
		_signGKSKFBinStart = signGKSKFBinStart;
	}

	public virtual void ReadFrames(CancellationToken cancel)
	{
		BorderMatch match = null;
		int read = 0;
		while (!cancel.IsCancellationRequested)
		{
			read = ReadBytes(MaxGrowthChunk);
			// A failed read or end of stream ends reading with an exception.
			if (read <= 0)
			{
				throw new Exception("Ошибка чтения из сокета 1");
			}
			if (BytesAvailable < LastFrameSize)
			{
				continue;
			}
			while (BytesAvailable >= LastFrameSize)
			{
				match = _itsHeaderReader(Buffer, ReadOffset, BytesAvailable);
				if (ByteSearch.ArrayEquals(match.Data, _signGKSKFBinStart))
				{
					while (BytesAvailable < match.Position)
					{
						// When less than a chunk of space is left at the tail, unread bytes move
						// to index 0. match.Position stays valid because it counts from
						// ReadOffset.
						if (BufferCapacity - WriteOffset < MaxGrowthChunk)
						{
							System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, BytesAvailable);
							ReadOffset = 0;
							WriteOffset = BytesAvailable;
						}
						read = ReadBytes(MaxGrowthChunk);
						if (read <= 0)
						{
							throw new Exception("Ошибка чтения из сокета 2");
						}
					}
					// Skips to the payload; match.Position is measured from the old ReadOffset,
					// so BytesAvailable must be recomputed after it.
					ReadOffset += match.Position;
					BytesAvailable = WriteOffset - ReadOffset;
					_onFrame(Buffer, ReadOffset, match.Count, match.Delimiter);
				}
				else
				{
					// The found index is used directly as the new ReadOffset, so bytes before the
					// next signature are dropped.
					int found = ByteSearch.IndexOf2(Buffer, _signGKSKFBinStart, ReadOffset, BytesAvailable);
					if (found != -1)
					{
						ReadOffset = found;
						BytesAvailable = WriteOffset - ReadOffset;
					}
					else
					{
						bool nextFound = false;
						// The last signature-length bytes are kept so that a signature split
						// across reads can still be found. With a 4-byte signature and WriteOffset
						// 100, bytes 96..99 move to 0..3 and WriteOffset becomes 4.
						System.Buffer.BlockCopy(Buffer, WriteOffset - _signGKSKFBinStart.Length, Buffer, 0, _signGKSKFBinStart.Length);
						ReadOffset = 0;
						WriteOffset = BytesAvailable = _signGKSKFBinStart.Length;
						// Reads go straight to SourceStream and stop once the buffer has no room
						// for another chunk.
						while (!nextFound && BufferCapacity - WriteOffset >= MaxGrowthChunk)
						{
							read = SourceStream.Read(Buffer, WriteOffset, MaxGrowthChunk);
							if (read <= 0)
							{
								break;
							}
							WriteOffset += read;
							BytesAvailable = WriteOffset - ReadOffset;
							found = ByteSearch.IndexOf2(Buffer, _signGKSKFBinStart, ReadOffset, BytesAvailable);
							if (found != -1)
							{
								ReadOffset = found;
								BytesAvailable = WriteOffset - ReadOffset;
								nextFound = true;
							}
						}
						if (!nextFound)
						{
							throw new Exception("Не найден следующий пакет.");
						}
					}
				}
			}
			// Compaction lets the next ReadBytes append after the leftover bytes at the buffer
			// start.
			if (BytesAvailable != 0)
			{
				System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, BytesAvailable);
			}
			ReadOffset = 0;
			WriteOffset = BytesAvailable;
			EnsureCapacity(MaxGrowthChunk);
		}
	}
}
