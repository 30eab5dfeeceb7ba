using System;
using System.IO;
using MideDor.DevCon.Melradex.Basic.Parser;

/// <summary>
/// Поток с фиксированным разделителем.
/// </summary>
public class DelimitedBlockStream : FrameBuffer2
{
	#region Поля (protected)

	/// <summary>
	/// Разделитель (первый).
	/// </summary>
	protected byte[] StartPattern = null;
	
	/// <summary>
	/// Разделитель (второй).
	/// </summary>
	protected byte[] EndPattern = null;
	
	/// <summary>
	/// Граница обнаружения разделителя.
	/// </summary>
	protected IncomingBorder Border = IncomingBorder.NoBorders;
	
	/// <summary>
	/// Признак обнаружения первого разделителя.
	/// </summary>
	protected bool IsSearchingStart = true;
	
	/// <summary>
	/// Признак обнаружения второго разделителя.
	/// </summary>
	protected bool IsSearchingEnd = false;

	/// <summary>
	/// Индекс первого разделителя в буфере данных.
	/// </summary>
	protected int StartIndex = -1;
	
	/// <summary>
	/// Индекс второго разделителя в буфере данных.
	/// </summary>
	protected int EndIndex = -1;

	#endregion

	#region Конструктор

	/// <summary>
	/// Конструктор класса.
	/// </summary>
	/// <param name="stream">Поток с данными.</param>
	/// <param name="startPattern">Первый разделитель кадров.</param>
	/// <param name="endPattern">Второй разделитель кадров.</param>
	/// <param name="border">Специальные границы обнаружения разделителя.</param>
	public DelimitedBlockStream(Stream stream, byte[] startPattern, byte[] endPattern, IncomingBorder border)
		: base(stream)
	{
		// At least the longer marker must be buffered before a search, so a marker is never tested
		// against a partial tail.
		MinHeaderBytes = Math.Max(startPattern.Length, endPattern.Length);
		StartPattern = startPattern;
		EndPattern = endPattern;
		Border = border;
	}

	#endregion

	#region Методы

	/// <summary>
	/// Получение нового пакета данных.
	/// </summary>
	/// <returns>Возвращает пакет данных из потока либо null, если пакет не сформирован.</returns>
	public override byte[] ReadFrame()
	{
		byte[] buff = null;
		bool fDetected = false;
		while (buff == null)
		{
			if (AvailableBytes > MinHeaderBytes)
			{
				if (IsSearchingStart)
				{
					// Обнаружение начала нового пакета.
					StartIndex = ByteSearch.IndexOf(Buffer, StartPattern, ReadOffset, AvailableBytes);
					if (StartIndex == -1)
					{
						// No start marker found: keep only the last StartPattern.Length bytes,
						// since a marker may straddle the next chunk.
						ReadOffset = WriteOffset - StartPattern.Length;
						AvailableBytes = WriteOffset - ReadOffset;
					}
					else
					{
						// When the start marker ends exactly at WriteOffset, it is moved to the
						// buffer head so the frame body is read from offset 0 onward.
						if (StartIndex + StartPattern.Length == WriteOffset)
						{ // Найдено с первым разделителем в конце, сдвигаем буфер.
							System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, StartPattern.Length);
							StartIndex = 0;
							WriteOffset = StartPattern.Length;
						}
						ReadOffset     = StartIndex + StartPattern.Length;
						AvailableBytes = WriteOffset - ReadOffset;
						IsSearchingStart = false;
						IsSearchingEnd   = true;
						continue;
					}
				}
				if (IsSearchingEnd)
				{
					// Обнаружение конца пакета.
					EndIndex = ByteSearch.IndexOf(Buffer, EndPattern, ReadOffset, AvailableBytes);
					if (EndIndex == -1)
					{
						// No end marker yet: keep the last EndPattern.Length bytes for a
						// straddling match and flag that the search resumes from there after
						// compaction.
						ReadOffset = WriteOffset - EndPattern.Length;
						AvailableBytes = WriteOffset - ReadOffset;
						fDetected = true;
					}
					else
					{
						// ReadOffset stays at the end marker, so the next start search includes
						// it, letting one marker close a frame and open the next when the patterns
						// match.
						ReadOffset = EndIndex;
						AvailableBytes = WriteOffset - ReadOffset;
						IsSearchingStart = true;
						IsSearchingEnd   = false;
						switch (Border)
						{
							case IncomingBorder.NoBorders :
								// Пакет без разделителей.
								int bufLen1 = EndIndex - (StartIndex + StartPattern.Length);
								buff = new byte[bufLen1];
								System.Buffer.BlockCopy(Buffer, StartIndex + StartPattern.Length, buff, 0, bufLen1);
								break;
							case IncomingBorder.First :
								// Пакет с первым разделителем.
								int bufLen2 = EndIndex - StartIndex;
								buff = new byte[bufLen2];
								System.Buffer.BlockCopy(Buffer, StartIndex, buff, 0, bufLen2);
								break;
							case IncomingBorder.Last :
								// Пакет со вторым разделителем.
								int bufLen3 = EndIndex + EndPattern.Length - (StartIndex + StartPattern.Length);
								buff = new byte[bufLen3];
								System.Buffer.BlockCopy(Buffer, StartIndex + StartPattern.Length, buff, 0, bufLen3);
								break;
							case IncomingBorder.Both :
								// Пакет с обоими разделителями.
								int bufLen4 = EndIndex + EndPattern.Length - StartIndex;
								buff = new byte[bufLen4];
								System.Buffer.BlockCopy(Buffer, StartIndex, buff, 0, bufLen4);
								break;
						}
						StartIndex = -1;
						EndIndex = -1;
						break;
					}
				}
			}
			if (AvailableBytes <= MinHeaderBytes)
			{
				// A frame is in progress: its bytes from StartIndex are kept, and they are moved
				// to the head only when fewer than ReadChunkSize bytes of room remain.
				if (StartIndex > 0)
				{
					if (BufferCapacity - WriteOffset < ReadChunkSize)
					{
						// Устранение ненужного куска данных в буфере.
						System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, WriteOffset - StartIndex);
						WriteOffset -= StartIndex;
						StartIndex = 0;
						if (fDetected)
						{
							ReadOffset = WriteOffset - EndPattern.Length;
						}
						else
						{
							// Restarting the end search right after the start marker rescans the
							// body already searched.
							ReadOffset = StartPattern.Length;
						}
						AvailableBytes = WriteOffset - ReadOffset;
						fDetected = false;
					}
				}
				if (StartIndex == -1)
				{
					if (BufferCapacity - WriteOffset < ReadChunkSize)
					{
						// Устранение ненужного куска данных в буфере.
						System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, WriteOffset - ReadOffset);
						WriteOffset -= ReadOffset;
						ReadOffset    = 0;
						AvailableBytes = WriteOffset - ReadOffset;
					}
				}
				// A read that yields no bytes ends the loop, and null is returned when no whole
				// frame was formed.
				if (FillBuffer(ReadChunkSize) <= 0)
				{
					break;
				}
			}				
		}
		return buff;
	}
	#endregion
}
