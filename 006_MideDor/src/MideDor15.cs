/*
 * Finds fixed-length chunks in a byte stream by searching for a prefix byte sequence.
 * StreamParserParameters carries the stream, the prefix and the chunk length, and
 * InitializeParameters must run before ReadChunk. ReadChunk alternates TryFindChunk and
 * ReadMoreData over the shared buffer until a whole chunk starting with the prefix is buffered.
 * StartOffset, DataEnd and dataRecievedCount mark the unsearched window between calls.
 */
#pragma warning disable 1591

using System;
using System.Threading;
using Basic;
using Basic.Parsing;
using Basic.Parsing.TransportLevel;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

internal class PrefixedChunkParser : FrameParserBase
{
	#region Private fields

	private byte[] _prefix;
	private int _chunkLength;
	#endregion

	private int _prefixPosition;

	#region Implementation of ChunkParserBase

	/// <summary>
	/// Gets parser type
	/// </summary>
	public override ParserType ParserType
	{
		get
		{
			return ParserType.Byte;
		}
	}

	/// <summary>
	/// Initializes parser using some parameters instance
	/// </summary>
	/// <param name="parameters">Some parameters instance</param>
	public override void InitializeParameters( ParserParameters parameters )
	{
		base.InitializeParameters( parameters );

		// A value of -1 means no prefix match is pending, which is also the condition under which
		// ReadMoreData may compact the buffer.
		_prefixPosition = -1;

		StreamParserParameters parameter = parameters as StreamParserParameters;

		if( parameter == null )
			return;

		_prefix = parameter.PrefixBytes;
		_chunkLength = parameter.PrefixLength;
		RequiredLength = _chunkLength;
	}

	/// <summary>
	/// Reads the nearest next parsed data's piece (in this case a byte data chunk)
	/// </summary>
	/// <param name="cancel">Indicates whether asynchronous data reading operation should be canceled</param>
	/// <returns>A read data</returns>
	public ByteDataChunk ReadChunk( CancellationToken cancel )
	{
		_prefixPosition = -1;

		while( !cancel.IsCancellationRequested )
		{
			bool result = TryFindChunk();

			if( result )
				break;

			// Reads only when the window is too short to hold a chunk; otherwise another search
			// runs on the data already buffered.
			if( dataRecievedCount <= RequiredLength )
				ReadMoreData();
		}

		// On cancellation the loop exits and DataChunk is returned as it stands.
		return DataChunk;
	}
	#endregion

	private bool TryFindChunk()
	{
		if( dataRecievedCount <= RequiredLength )
			return false;

		_prefixPosition = ByteSearch.IndexOf( Buffer, _prefix, StartOffset, dataRecievedCount );

		if( _prefixPosition != -1 )
		{
			// Example: with chunk length 154, DataEnd 1000 and a match at 900, 1054 exceeds 1000,
			// so the window restarts at 900 with 100 bytes and more data is read.
			if( ( _prefixPosition + _chunkLength ) > DataEnd )
			{
				StartOffset = _prefixPosition;
				dataRecievedCount = DataEnd - StartOffset;
				_prefixPosition = -1;
				return false;
			}

			SetCurrentChunk();
			return true;
		}

		// Keeps the last prefix-length bytes so that a prefix split across two reads can still
		// match.
		StartOffset = DataEnd - _prefix.Length;
		dataRecievedCount = DataEnd - StartOffset;

		return false;
	}

	private void SetCurrentChunk()
	{
		if( ( _prefixPosition + _prefix.Length ) == DataEnd )
		{
			System.Buffer.BlockCopy( Buffer, _prefixPosition, Buffer, 0, _prefix.Length );
			_prefixPosition = 0;
			DataEnd = _prefix.Length;
		}

		// The next search starts after the chunk; the chunk itself begins at the prefix, so the
		// prefix bytes are included in it.
		StartOffset = _prefixPosition + _chunkLength;
		dataRecievedCount = DataEnd - StartOffset;
		DataChunk.BeginOffset = _prefixPosition;
		DataChunk.Length = _chunkLength;
	}

	private void ReadMoreData()
	{
		// Moves the unsearched bytes to the buffer start when less than 102400 bytes of room
		// remain after DataEnd.
		if( _prefixPosition == -1 && ( BufferCapacity - DataEnd ) < 102400 )
		{
			System.Buffer.BlockCopy( Buffer, StartOffset, Buffer, 0, DataEnd - StartOffset );
			DataEnd -= StartOffset;
			StartOffset = 0;
			dataRecievedCount = DataEnd - StartOffset;
		}

		ReadFromStream( 102400 );
	}
}

internal class StreamParserParameters : ParserParameters
{
	private readonly byte[] _prefixBytes;
	private readonly int _prefixLength;

	public StreamParserParameters( System.IO.Stream stream, byte[] terminatingSequence, int maximumSize )
		: base( stream )
	{
		_prefixBytes = terminatingSequence;
		_prefixLength = maximumSize;
	}

	public byte[] PrefixBytes
	{
		get
		{
			return _prefixBytes;
		}
	}

	public int PrefixLength
	{
		get
		{
			return _prefixLength;
		}
	}
}

#pragma warning restore 1591
