using System;
using Basic;

/// <summary>
/// Помощник для обработки полученных данных.
/// Обеспечивает посыл данных в декодер кадров, исключив из потока H264 NAL заголовки.
/// </summary>
internal class StartCodeSplitter
{
	private readonly Action<byte[], int, int> dataHandler;
	private const int MaxProbeCount = 200;
	private bool? passThrough;
	private int probeCount;
	private readonly IChunkFeeder filter;
	private readonly byte[] anchor;

	public StartCodeSplitter(Action<byte[], int, int> dataHandler, IChunkFeeder byteArrayFilter, byte[] anchor)
	{
		this.dataHandler = dataHandler;
		filter = byteArrayFilter;
		this.anchor = anchor;

		passThrough = null;
		probeCount = 0;
	}

	/// <summary>
	/// Обработать пришедшие из сети данные.
	/// </summary>
	public void Process(byte[] buffer, int offset, int length)
	{

		// Once pass-through is set, data is never searched for the anchor again.
		if (passThrough.HasValue && passThrough.Value)
		{
			dataHandler(buffer, offset, length);
			return;
		}

		int anchorIndex = ByteSearch.IndexOf2(buffer, anchor, offset, length);
		if (anchorIndex < 0)
		{
			// если залезли в ограничительное число байт, но не было найдено
			// условие для завершения и так и не установили условие на видоизменение входных данных,
			// то скорее всего перед нами поток данных без NAL заголовков. 
			// => возьмем поток без изменений
			if (!passThrough.HasValue)
			{
				// After 200 chunks with no anchor and no earlier decision, the stream is treated
				// as having no NAL headers and passed through for good.
				if (probeCount < MaxProbeCount)
				{
					probeCount++;
				}
				else
				{
					passThrough = true;
				}
			}

			dataHandler(buffer, offset, length);
			return;
		}

		// якорь найден, удаляем NAL header из потока
		if (!passThrough.HasValue)
			passThrough = false;

		// Bytes before the anchor go to the handler unchanged; the rest, anchor included, goes
		// through the filter.
		int headLength = anchorIndex - offset;
		// возможно якорь попал вначале
		if (headLength > 0)
		{
			dataHandler(buffer, offset, headLength);
		}

		int remainingLength = length - headLength;
		filter.Feed(dataHandler, buffer, anchorIndex, remainingLength);
	}
}
