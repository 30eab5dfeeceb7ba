using System;
using System.Globalization;
using System.IO;

using Basic.Data;
using Basic.Parsing.TransportLevel;

/// <summary>
/// Buffers bytes from a stream so derived parsers can find frame delimiters. Unprocessed data
/// always lies between StartOffset and DataEnd.
/// </summary>
public abstract partial class FrameParserBase : IParser
{
	protected readonly ByteDataChunk DataChunk;
	protected Stream InputStream;

	//буфер для накопления принимаемых по tcp-пакетов
	protected byte[] Buffer;

	//ограничение на максимальный размер буфера пакетов
	protected const int MaxBufferSize = 20971520;

	//длина данных от начала StartOffset до DataEnd
	protected int _alarmPacketsBufferLength;

	// the same length under the names the derived parsers read it by
	protected int Count { get { return _alarmPacketsBufferLength; } set { _alarmPacketsBufferLength = value; } }
	protected int dataRecievedCount { get { return _alarmPacketsBufferLength; } set { _alarmPacketsBufferLength = value; } }

	// set by parsers that want the receive tick kept with each chunk
	protected bool _AddParserTickToPacket;

	//минимальная длина данных, которая должна быть в буфере начиная с найденного ограничителя
	protected int RequiredLength;

	//размер порции данных, читаемой из потока за один раз
	protected const int ChunkSize = 102400;

	//индекс по буферу пакетов, указывает на конец данных,
	//записанных функцией ReadFromStream() в Buffer
	protected int DataEnd;

	//индекс по буферу пакетов, указывает на начало ещё не обработанных данных
	protected int StartOffset;

	//размер реального буфера пакетов (может расти)
	protected int BufferCapacity = 262144;

	// Идент потока сообщений.
	private string _messageSourceId;

	protected DeviceDumpWriter ParserState;

	public abstract ParserType ParserType { get; }

	protected string SourceId
	{
		get { return _messageSourceId; }
		set	{ _messageSourceId = value; }
	}

	protected FrameParserBase()
	{
		Buffer = new byte[ BufferCapacity ];
		DataChunk = new ByteDataChunk( Buffer, 0, 0 );
		StartOffset = 0;
		DataEnd = 0;
		_alarmPacketsBufferLength = 0;
	}

	public virtual void InitializeParameters( ParserParameters parserParameters )
	{
		InputStream = parserParameters.InputStream;
	}

	protected void ReadFromStream( int neededLength )
	{
		if( neededLength == 0 )
		{
			return;
		}

		_ensureMemory( neededLength );

		int byteReadCount
			= InputStream.Read( Buffer, DataEnd, neededLength );
		// Zero bytes read means the stream is over; callers see an EndOfStreamException instead of
		// waiting forever.
		if( byteReadCount == 0 )
		{
			throw new EndOfStreamException( "Достигнут конец потока" );
		}

		DataEnd += byteReadCount;
		_alarmPacketsBufferLength = DataEnd - StartOffset;
	}

	protected void _ensureMemory( int neededLength )
	{

		// The buffer grows by neededLength on each pass. Growth stops with an error once the
		// capacity exceeds 20 MiB, which caps memory use for bad streams.
		while( BufferCapacity - DataEnd < neededLength )
		{
			if( BufferCapacity > MaxBufferSize )
			{
				throw new IOException( "Буффер кадров достиг " + BufferCapacity.ToString( CultureInfo.InvariantCulture ) + " б (камера шлёт неверные данные)" );
			}

			Array.Resize< byte >( ref Buffer, BufferCapacity + neededLength );
			DataChunk.Buffer = Buffer;
			BufferCapacity += neededLength;
		}
	}

	protected void _ensureMemory( ref byte[] buffer, int bufferSize, int dataEnd, int neededLength )
	{
		for( ; bufferSize - dataEnd < neededLength; bufferSize += neededLength )
		{
			if( bufferSize > MaxBufferSize )
			{
				throw new IOException( "Буффер кадров достиг " + bufferSize.ToString( CultureInfo.InvariantCulture ) + " б (камера шлёт неверные данные)" );
			}

			Array.Resize< byte >( ref buffer, bufferSize + neededLength );
			DataChunk.Buffer = Buffer;
		}
	}

	/// <summary>
	/// Читает поток в буфер, пока в нём не будет найден ограничитель, затем дочитывает данные до длины RequiredLength.
	/// </summary>
	/// <param name="messageTerminatorValue">Ограничитель.</param>
	protected void ReadUntilDelimiter( byte[] messageTerminatorValue )
	{
		bool foundTerminator = false;

		while( !foundTerminator )
		{
			while( _alarmPacketsBufferLength < messageTerminatorValue.Length )
			{
				// если в конце буфера осталось мало места,
				// то сдвинуть необработанные данные к началу буфера
				if( BufferCapacity - DataEnd < ChunkSize )
				{
					System.Buffer.BlockCopy(
						Buffer,
						StartOffset,
						Buffer,
						0,
						_alarmPacketsBufferLength );

					StartOffset = 0;
					DataEnd = _alarmPacketsBufferLength;
				}

				// дозаполнить буфер новыми пакетами
				ReadFromStream( ChunkSize );
			}

			// найти в буфере пакетов индекс начала ограничителя
			int nextTerminatorPosition = ByteSearch.IndexOf(
				Buffer,
				messageTerminatorValue,
				StartOffset,
				_alarmPacketsBufferLength );

			if( nextTerminatorPosition != -1 )
			{
				StartOffset = nextTerminatorPosition;
				_alarmPacketsBufferLength = DataEnd - StartOffset;
				foundTerminator = true;
			}
			else
			{
				// оставить конец буфера, в котором может начинаться ограничитель
				int bufferPartLength = _alarmPacketsBufferLength < messageTerminatorValue.Length - 1
					? _alarmPacketsBufferLength
					: messageTerminatorValue.Length - 1;

				// и перенести его в начало буфера
				System.Buffer.BlockCopy(
					Buffer,
					DataEnd - bufferPartLength,
					Buffer,
					0,
					bufferPartLength );

				_alarmPacketsBufferLength = DataEnd = bufferPartLength;
				StartOffset = 0;
			}
		}

		// The search has already set StartOffset to the delimiter, so RequiredLength is counted
		// from the delimiter itself.
		while( _alarmPacketsBufferLength < RequiredLength )
		{
			ReadFromStream( ChunkSize );
		}
	}
}
