using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using Basic.Data;
using Basic.Parsing.TransportLevel;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

using System.Collections.Generic;

public class PacketStreamReader : IChunkReaderInit
{
	private const int minPackLength = 56;

	private const int dataPartSize = 102400;
	
	private Action<ByteDataChunk, int, DateTime> msgHandler;

	override public ParserType ProtocolKind()
	{
		return ParserType.Pack;
	}

	public PacketStreamReader(Stream inputStreamParam, Action<ByteDataChunk, int, DateTime> newHandler)
	{
		inputStream = inputStreamParam;
		remainingThreshold = minPackLength;
		msgHandler = newHandler;
	}

	/// <summary>
	/// Цикл вычитывания пакетов (из заголовка блока данных получаем номер канала и таймстамп)
	/// </summary>
	public void ReadPackets(System.Threading.CancellationToken ct)
	{
		Int32 readLength;
		while ((readLength = inputStream.Read(buffer, bufferLength, dataPartSize)) > 0 && !ct.IsCancellationRequested)
		{
			bufferLength += readLength;
			dataLength = bufferLength - readPosition;

			if (readLength <= 0)
				throw new Exception("Ошибка чтения из сокета 1");

			while (dataLength >= remainingThreshold) //проверка, хватает ли уже данных для того, чтобы определить тип следующего пакета
			{
				PackedStreamHeader packHdr;
				unsafe{ fixed (byte* ptr = buffer) //приведение следующего фрагмента памяти к указанному типу 
				{
					packHdr = *(PackedStreamHeader*)(ptr + readPosition);
				}}

				if (packHdr.Byte1 == 0x32 && packHdr.Byte2 == 0x36) //если видим сигнатуру пакета данных "26" 
				{
					if (packHdr.Int0 <= 0 || packHdr.Int0 > buffer.Length || packHdr.Int6 < 0 || packHdr.Int6 > packHdr.Int0)
						throw new Exception("Некорректная длина пакета.");

					while (dataLength < packHdr.Int0) //дожидаемся данных в размере, указанном в заголовке пакета
					{
						if (streamOffset - bufferLength < dataPartSize)
						{
							System.Buffer.BlockCopy(buffer, readPosition, buffer, 0, dataLength);
							readPosition = 0;
							bufferLength = dataLength;
						}

						ReadFinishNotify(dataPartSize);
					}
					readPosition += packHdr.Int0; //сдвигаем начало фрагмента данных с учетом только что обработанного пакета
					dataLength = bufferLength - readPosition;

					currentChunk.BeginOffset = readPosition - packHdr.Int6;
					currentChunk.Length = packHdr.Int6;

					DateTime dtSave = new DateTime(1970, 01, 01);
					dtSave = dtSave.AddSeconds(packHdr.UnixTimeSeconds);
					dtSave = dtSave.AddMilliseconds(packHdr.Int3 / 1000);

					msgHandler(currentChunk, (int)packHdr.Byte4, dtSave.ToUniversalTime()); 
				}
				else if (packHdr.Byte1 == 0x44 && packHdr.Byte2 == 0x56) //если видим сигнатуру packet
				{
					if(dataLength >= 7)
					{ 
						int packetLength = ((int)buffer[readPosition + 6] << 8) | ((int)buffer[readPosition + 7]);
						if (packetLength <= 0 || packetLength > buffer.Length)
							throw new Exception("Некорректная длина пакета.");
						while (dataLength < packetLength)
						{
							if (streamOffset - bufferLength < dataPartSize)
							{
								System.Buffer.BlockCopy(buffer, readPosition, buffer, 0, dataLength);
								readPosition = 0;
								bufferLength = dataLength;
							}

							ReadFinishNotify(dataPartSize);
						}
						readPosition += packetLength;
						dataLength = bufferLength - readPosition;

						//игнорируем эти пакеты
					}
				}
				else //если заголовок не распознан, то, возможно, в потоке присутствуют дополнительные данные между пакетами 
				{
					byte[] searchPattern = new byte[] { 0x32, 0x36 };
					Int32 searchResult = ByteSearch.IndexOf2(buffer, searchPattern, readPosition, dataLength);
					if (searchResult != -1)
					{
						readPosition = searchResult - 1;
						dataLength = bufferLength - readPosition;
					}
					else
					{
						bool searchResultBool = false;
						System.Buffer.BlockCopy(buffer, bufferLength - 2, buffer, 0, 2); //если следующий заголовок может разделяться между двумя порциями, то копируем последние 2 байта в начало
						readPosition = 0;
						bufferLength = dataLength = 2;
							
						while ((!searchResultBool) // пока не получим заголовок
							&& (streamOffset - bufferLength >= dataPartSize)) // осталось место в памяти для следующего сообщения
						{
							readLength = inputStream.Read(buffer, bufferLength, dataPartSize);
							if (readLength <= 0)
								break;
							bufferLength += readLength;
							dataLength = bufferLength - readPosition;
							searchResult = ByteSearch.IndexOf2(buffer, searchPattern, readPosition, dataLength);
							if (searchResult != -1)
							{
								readPosition = searchResult - 1;
								dataLength = bufferLength - readPosition;
								searchResultBool = true;
							}
						}
						
						if(!searchResultBool)
							throw new Exception("Не найден следующий пакет."); //если до сих пор не нашли заголовок пакета, то мы потеряли поток данных
					}
				}
			}
			
			//сдвиг заполненных данными байт в начало буфера
			if (dataLength != 0)
			{
				System.Buffer.BlockCopy(buffer, readPosition, buffer, 0, dataLength);
			}

			readPosition = 0;
			bufferLength = dataLength;
			
			MoveFillCursor(dataPartSize);
		}
	}
}

public class ArchiveFragmentProvider5 : ArchiveProviderBase
{ 
	public ArchiveFragmentProvider5(ConnectionParameters conParams) : base(conParams) { }

	override public List<ArchiveFragment> GetArchiveFragments(DateTime begin, DateTime end)
	{
		return ArchivePlaybackProvider.GetArchiveFragments(this.ConParams, begin, end);
	}
}
