/*
 * Reads packets from a stream whose bytes first pass through a SignatureFilter. It locates each
 * packet by a byte signature, waits until the whole payload is buffered, and hands it to a
 * caller-supplied handler. The caller-supplied parser runs on the unread buffer region; a packet
 * is accepted only when its Data starts with the signature. Anything else starts a resync scan to
 * the next signature.
 */
using System;
using System.IO;

public class PacketStreamReader : PacketStreamBase
{
	private readonly byte[] _signature;
	private SignatureFilter _filter;
	private bool _stopRequested;
	private readonly Func<byte[], int, int, StreamPacket> _parsePacket;
	private readonly Action<byte[], int, int, int, byte> _handlePacket;
	public PacketStreamReader(Stream stream, Func<byte[], int, int, StreamPacket> parsePacket, Action<byte[], int, int, int, byte> handlePacket, int minPacketSize, byte[] signature)
		: base(stream)
	{
		_parsePacket = parsePacket;
		_handlePacket = handlePacket;
		MinPacketSize = minPacketSize;
		_signature = signature;
	}

	public void RequestStop()
	{
		_stopRequested = true;
	}

	public virtual void ReadPackets()
	{
		// A new filter is created on each call, so bytes it held back in a previous run are not
		// carried over; entries of 65535 in its pattern act as wildcards.
		_filter = new SignatureFilter(new int[8] { 0, 0, 65535, 65535, 0, 0, 0, 20 }, ReadFromStream);
		StreamPacket packet = null;
		int readCount = 0;
		while (true)
		{
			readCount = FillBuffer(_filter, 100);
			if (readCount < 0)
			{
				throw new Exception("Ошибка чтения из сокета 1");
			}
			// Too few bytes to parse, so it reads again at once, without compacting or waiting.
			if (BytesAvailable < MinPacketSize)
			{
				continue;
			}
			while (BytesAvailable >= MinPacketSize)
			{
				packet = _parsePacket(DataBuffer, ReadOffset, BytesAvailable);
				if (packet.Data != null && ByteSequenceSearch.StartsWith(packet.Data, _signature))
				{
					if (packet.PayloadLength < 0 || packet.PayloadLength > BufferSize)
					{
						throw new Exception("Неверная длина пакета.");
					}
					while (BytesAvailable < packet.PayloadLength)
					{
						// Moves the unread bytes to the buffer start when fewer than 100 bytes of
						// room remain at the tail, so the rest of the payload has space to arrive.
						if (BufferSize - WriteOffset < 100)
						{
							Buffer.BlockCopy(DataBuffer, ReadOffset, DataBuffer, 0, BytesAvailable);
							ReadOffset = 0;
							WriteOffset = BytesAvailable;
						}
						readCount = FillBuffer(_filter, 100);
						if (readCount < 0)
						{
							throw new Exception("Ошибка чтения из сокета 2");
						}
					}
					// ReadOffset is advanced before the handler runs, so the handler receives the
					// offset just past the payload.
					ReadOffset += packet.PayloadLength;
					BytesAvailable = WriteOffset - ReadOffset;
					_handlePacket(DataBuffer, ReadOffset, packet.PayloadOffset, packet.PayloadLength, packet.Channel);
					// A stop request takes effect only after a whole packet has been handled.
					if (_stopRequested)
					{
						return;
					}
				}
				else
				{
					int nextPacket = ByteSequenceSearch.IndexOfSequence(DataBuffer, _signature, ReadOffset, BytesAvailable);
					if (nextPacket != -1)
					{
						ReadOffset = nextPacket;
						BytesAvailable = WriteOffset - ReadOffset;
					}
					else
					{
						bool found = false;
						// No signature is in the buffered bytes. The last signature-length bytes
						// are kept at the front so that a signature split across reads can still
						// be found. More data is then read while at least 100 bytes of room
						// remain. If a read returns nothing or the buffer fills without a match,
						// it throws.
						Buffer.BlockCopy(DataBuffer, WriteOffset - _signature.Length, DataBuffer, 0, _signature.Length);
						ReadOffset = 0;
						WriteOffset = (BytesAvailable = _signature.Length);
						while (!found && BufferSize - WriteOffset >= 100)
						{
							readCount = FillBuffer(_filter, 100);
							if (readCount <= 0)
								break;
							nextPacket = ByteSequenceSearch.IndexOfSequence(DataBuffer, _signature, ReadOffset, BytesAvailable);
							if (nextPacket != -1)
							{
								ReadOffset = nextPacket;
								BytesAvailable = WriteOffset - ReadOffset;
								found = true;
							}
						}
						if (!found)
						{
							throw new Exception("Не найден следующий пакет.");
						}
					}
				}
			}
			// Unread bytes are moved to the buffer start before waiting for more data.
			if (BytesAvailable != 0)
			{
				Buffer.BlockCopy(DataBuffer, ReadOffset, DataBuffer, 0, BytesAvailable);
			}
			ReadOffset = 0;
			WriteOffset = BytesAvailable;
			WaitForData(100);
		}
	}
}
