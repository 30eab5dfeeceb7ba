using Gardalor.Frames.Sound;
using Basic.Data;
using Basic.Queues;
using System;
using System.Collections.Generic;

/// <summary>
/// Класс устарел, поддержка сохранена для совместимсти.
/// </summary>
[Obsolete("Устарело!", false)]
public class SoundFrameQueue
{
	readonly int chunkLength;

	const int MaxQueueLength = 30;
	readonly ChunkSplitter splitter;
	readonly DataQueue<byte[]> queue;

	readonly int readTimeout;

	#region constructor
	/// <summary>
	/// Конструктор, принимает длину кусочков аудиоданных, на которые будет резаться присылаемый звуковой кадр.
	/// </summary>
	/// <param name="chunkLength">Длина кусочка аудиоданных.</param>
	/// <param name="readTimeout">Время ожидания данных при чтении.</param>
	public SoundFrameQueue(int chunkLength, int readTimeout = 1000)
	{
		this.chunkLength = chunkLength;
		splitter = new ChunkSplitter(this.chunkLength);
		queue = new DataQueue<byte[]>(MaxQueueLength, false, false);

		this.readTimeout = readTimeout;
	}
	#endregion

	#region public methods
	/// <summary>
	/// Из данного аудиокадра делает кусочки, фиксированной при создании класса длины и дбавляет их в очередь. Если буфер переполняется, то новые данные добавляются вместо них.
	/// </summary>
	/// <param name="soundFrame">Звуковой кадр.</param>
	public void AddSoundFrame(RawSoundFrame soundFrame)
	{
		try
		{
			RawSoundFrame frame = soundFrame;
			List<byte[]> chunks = SplitFrame(frame);

			if (chunks == null)
			{
				return;
			}
			foreach (byte[] chunk in chunks)
			{
				queue.Enqueue(chunk);
			}
		}
		catch (Exception ex)
		{
			LogFacade.LogExceptionMessage(ex, "{B379A38D-97E7-45DC-8E21-1220278D69B5}");
		}
	}

	List<byte[]> SplitFrame(RawSoundFrame frame)
	{
		try
		{
			List<byte[]> chunks = new List<byte[]>();

			ByteDataChunk data
				= splitter.Add(
				frame.UndecodedRefData.Buffer,
				frame.UndecodedRefData.Offset,
				frame.UndecodedRefData.Length);

			if (data != null && data.Length > 0)
			{
				int chunkCount = data.Length / chunkLength;
				for (int index = 0; index < chunkCount; index++)
				{
					byte[] chunk = new byte[chunkLength];
					Buffer.BlockCopy(data.Buffer, data.BeginOffset + index * chunkLength, chunk, 0, chunkLength);

					chunks.Add(chunk);
				}
			}
			return chunks;
		}
		catch (Exception ex)
		{
			LogFacade.LogExceptionMessage(ex, "F6B2FE10-DCDD-4410-B9A4-10E7B789E093");
			return null;
		}
	}

	/// <summary>
	/// Считывает из памяти блок данных. Если буфер пуст, то вызов будет висеть не больше времени ожидания, заданного в конструкторе.
	/// </summary>
	public byte[] NextChunk()
	{
		return queue.Dequeue(readTimeout);
	}
	#endregion
}
