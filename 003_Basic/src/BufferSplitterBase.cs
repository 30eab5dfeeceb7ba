using System;

/// <summary>
/// Splits a block of an elementary stream at its start codes and hands each unit to an output.
/// The start code is given as the value the search function reads at its position (00 00 01 read
/// little-endian as three bytes is 0x010000; 00 00 00 01 as four bytes is 0x01000000). A unit whose
/// type (taken from the byte after the start code) is significant runs to the end of the block.
/// </summary>
public abstract class BufferSplitterBase
{
	private readonly uint _startCode;
	private readonly int _startCodeLength;
	private readonly Func<byte[], int, int, uint, int> _search;
	private readonly bool _keepStartCode;

	protected BufferSplitterBase(uint startCode, int startCodeLength, Func<byte[], int, int, uint, int> search, bool keepStartCode)
	{
		_startCode = startCode;
		_startCodeLength = startCodeLength;
		_search = search;
		_keepStartCode = keepStartCode;
	}

	/// <summary>
	/// Maps the first byte after a start code to the unit type.
	/// </summary>
	protected abstract int MapByte(int value);

	/// <summary>
	/// True for the unit types that carry the picture data and end the search in a block.
	/// </summary>
	protected abstract bool IsSignificant(int value);

	/// <summary>
	/// Hands every unit of the block to output, without the start code unless the subclass keeps it.
	/// Bytes before the first start code are not a unit and are skipped.
	/// </summary>
	public void Split(Action<byte[], int, int> output, byte[] buffer, int offset, int count)
	{
		int end = offset + count;
		int start = _search(buffer, offset, count, _startCode);
		while (start >= 0)
		{
			int dataStart = start + _startCodeLength;
			int next = -1;
			if (dataStart < end && !IsSignificant(MapByte(buffer[dataStart])))
			{
				next = _search(buffer, dataStart, end - dataStart, _startCode);
			}
			int unitEnd = next < 0 ? end : next;
			int unitStart = _keepStartCode ? start : dataStart;
			if (unitEnd > unitStart)
			{
				output(buffer, unitStart, unitEnd - unitStart);
			}
			start = next;
		}
	}

	/// <summary>
	/// Split that logs a failure of the output instead of passing it on, so one bad block does not
	/// stop the stream.
	/// </summary>
	public void SafeCall(Action<byte[], int, int> output, byte[] buffer, int offset, int count)
	{
		try
		{
			Split(output, buffer, offset, count);
		}
		catch (Exception ex)
		{
			LogFacade.LogExceptionMessage(ex, "Ошибка разбора потока по стартовым кодам");
		}
	}
}
