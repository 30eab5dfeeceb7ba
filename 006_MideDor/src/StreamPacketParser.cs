using System;
using System.IO;

using Basic;
using Basic.Parsing.TransportLevel;
using Basic.Data;

using Checks = Basic.Checks.Check;
using BPDH = Basic.Parsing.DataHunting;

public class StreamPacketParser : IParserInitializer
{
	Action<ByteDataChunk, int, DateTime> _frameReceived;
	private const int MinimalPacketSize = 56;

	public override ParserType ParserType { get { return ParserType.ByteCustom; } }

	public StreamPacketParser(Stream b, Action<ByteDataChunk, int, DateTime> c)
	{
		StreamBytesCache = b;
		MinimalProcessingBufferSize = MinimalPacketSize;
		_frameReceived = c;
	}

	private bool IsPacketLengthInRange(int length)
	{
		return length > 0 && length <= BufferCapacity - 102400;
	}

	public void Parse()
	{
		var num = -1;
		while ((num = StreamBytesCache.Read(ReceiveBuffer, WriteOffset, 102400)) > 0)
		{
			WriteOffset += num;
			UnprocessedCount = WriteOffset - ReadOffset;

			if (num <= 0) throw new Exception("Ошибка чтения из сокета 1");
			while (UnprocessedCount >= MinimalProcessingBufferSize)
			{
				PackedRecordHeader headerVideoPacket;
				unsafe
				{
					fixed (byte* dataPtr = ReceiveBuffer)
					{
						headerVideoPacket = *(PackedRecordHeader*)(dataPtr + ReadOffset);
					}
				}
				if (headerVideoPacket.SecondFlag == 0x32 && headerVideoPacket.ThirdFlag == 0x36
					&& (!IsPacketLengthInRange(headerVideoPacket.FirstCount)
						|| headerVideoPacket.ThirdLength < 0
						|| headerVideoPacket.ThirdLength > headerVideoPacket.FirstCount))
				{
					ReadOffset += 2;
					UnprocessedCount = WriteOffset - ReadOffset;
				}
				else if (headerVideoPacket.SecondFlag == 0x32 && headerVideoPacket.ThirdFlag == 0x36)
				{
					while (UnprocessedCount < headerVideoPacket.FirstCount)
					{
						if (BufferCapacity - WriteOffset < 102400)
						{
							Buffer.BlockCopy(ReceiveBuffer, ReadOffset, ReceiveBuffer, 0, UnprocessedCount);
							ReadOffset = 0;
							WriteOffset = UnprocessedCount;
						}
						WaitReceive(102400);
					}
					
					ReadOffset += headerVideoPacket.FirstCount;

					//количество данных в буфере для обработки.
					UnprocessedCount = WriteOffset - ReadOffset;
					
					FrameChunk.BeginOffset = ReadOffset - headerVideoPacket.ThirdLength;
					FrameChunk.Length = headerVideoPacket.ThirdLength;

					var lg = new DateTime(1970, 1, 1);
					lg = lg.AddSeconds(headerVideoPacket.FirstOffset);
					lg = lg.AddMilliseconds(headerVideoPacket.SecondOffset / 1000);

					_frameReceived(FrameChunk, (int)headerVideoPacket.FirstCode, lg.ToUniversalTime());
				}
				else if (headerVideoPacket.SecondFlag == 0x44 && headerVideoPacket.ThirdFlag == 0x56)
				{
					if (UnprocessedCount >= 7)
					{
						var dataLength = ((int)ReceiveBuffer[ReadOffset + 6] << 8) | ((int)ReceiveBuffer[ReadOffset + 7]);

						if (!IsPacketLengthInRange(dataLength))
						{
							ReadOffset += 1;
							UnprocessedCount = WriteOffset - ReadOffset;
						}
						else
						{
							while (UnprocessedCount < dataLength)
							{
								if (BufferCapacity - WriteOffset < 102400)
								{
									Buffer.BlockCopy(ReceiveBuffer, ReadOffset, ReceiveBuffer, 0, UnprocessedCount);
									ReadOffset = 0;
									WriteOffset = UnprocessedCount;
								}
								WaitReceive(102400);
							}

							ReadOffset += dataLength;

							//количество данных в буфере для обработки.
							UnprocessedCount = WriteOffset - ReadOffset;
						}
					}
				}
				else
				{
					var headerBytes = new byte[2] { 0x32, 0x36 };
					var idx = ByteSequenceSearch.IndexOfSequence(ReceiveBuffer, headerBytes, ReadOffset, UnprocessedCount);
					if (idx != -1)
					{
						ReadOffset = idx - 1;
						UnprocessedCount = WriteOffset - ReadOffset;
					}
					else
					{
						bool iFound = false;

						Buffer.BlockCopy(ReceiveBuffer, WriteOffset - headerBytes.Length, ReceiveBuffer, 0, headerBytes.Length);
						ReadOffset = 0;
						WriteOffset = UnprocessedCount = headerBytes.Length;

						while (!iFound && (BufferCapacity - WriteOffset) >= 102400)
						{
							num = StreamBytesCache.Read(ReceiveBuffer, WriteOffset, 102400);
							WriteOffset += num;
							UnprocessedCount = WriteOffset - ReadOffset;

							idx = ByteSequenceSearch.IndexOfSequence(ReceiveBuffer, headerBytes, ReadOffset, UnprocessedCount);
							if (idx != -1)
							{
								ReadOffset = idx - 1;
								UnprocessedCount = WriteOffset - ReadOffset;
								iFound = true;
							}
						}

						if (!iFound) throw new Exception("Не найден следующий пакет.");
					}
				}

				
				if (UnprocessedCount < MinimalProcessingBufferSize)
				{
					if (UnprocessedCount != 0) Buffer.BlockCopy(ReceiveBuffer, ReadOffset, ReceiveBuffer, 0, UnprocessedCount);

					ReadOffset = 0;
					WriteOffset = UnprocessedCount;

					ContinueReceive(102400);
				}
			}
		}
	}
}
