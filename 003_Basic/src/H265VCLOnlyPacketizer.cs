using Gardalor;
using Gardalor.Frames.Video;
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.ContentLevel.Hevc;
using Basic.Parsing.ContentLevel.HEVC;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Predicates over the 6-bit HEVC NAL unit type; the range checks rely on the numeric order of the
/// enum values.
/// </summary>
static internal class HevcNaluTypeExtensions
{
	public static bool IsIntraPictureNalu(this HevcNaluType type)
	{
		return type >= HevcNaluType.NAL_BLA_W_LP && type <= HevcNaluType.NAL_CRA_NUT;
	}	public static bool IsIdrNalu(this HevcNaluType type)
	{
		return type == HevcNaluType.NAL_IDR_W_RADL || type == HevcNaluType.NAL_IDR_N_LP;
	}	public static bool IsBlaNalu(this HevcNaluType type)
	{
		return type == HevcNaluType.NAL_BLA_W_RADL || type == HevcNaluType.NAL_BLA_W_LP ||
			type == HevcNaluType.NAL_BLA_N_LP;
	}	public static bool IsParameterOrSeiNalu(this HevcNaluType type)
	{
		return type >= HevcNaluType.NAL_VPS && type <= HevcNaluType.NAL_AUD ||
			type == HevcNaluType.NAL_SEI_PREFIX || type == HevcNaluType.NAL_SEI_SUFFIX ||
			type.IsReservedNonVclNalu();
	}	public static bool IsReservedNonVclNalu(this HevcNaluType type)
	{
		return type >= HevcNaluType.NAL_RSV_UNSPEC41 && type <= HevcNaluType.NAL_RSV_UNSPEC44 ||
			type >= HevcNaluType.NAL_RSV_UNSPEC48 && type <= HevcNaluType.NAL_RSV_UNSPEC55;
	}	public static bool IsVclSliceNalu(this HevcNaluType type)
	{
		// True for every type up to RASL_R and for the BLA..CRA range, the same slice types that
		// ProcessSingleNalu sends to ProcessSlice.
		return type <= HevcNaluType.NAL_RASL_R || type >= HevcNaluType.NAL_BLA_W_LP && type <= HevcNaluType.NAL_CRA_NUT;
	}
}

class H265VCLOnlyPacketizer
{
	/// <summary>
	/// The HEVC NAL unit header is two bytes long, and its type field sits in the first byte.
	/// </summary>
	public const int NaluHeaderSize = 2;
	public const uint MaxPayloadSize = 16 * 4096;

	static public readonly byte[] LongStartCode = { 0, 0, 0, 1 };

	/// <summary>
	/// Optional gate applied to every NAL unit in ProcessSingleNalu: when it returns false the unit
	/// is dropped, and a null filter accepts everything.
	/// </summary>
	readonly Func<byte[], int, int, bool> _naluFilter;

	int _framesSinceIntra;
	/// <summary>
	/// Set when a cached parameter set is added or its bytes differ from the stored copy; it tells
	/// BuildParameterSets to rebuild _parameterSets.
	/// </summary>
	bool _parameterSetsChanged;
	byte[] _parameterSets;
	readonly IBytesMemoryManager _memoryManager;
	readonly PacketizerOptions _options;

	readonly byte[] _shortStartCode = { 0, 0, 1 };
	/// <summary>
	/// While true, ProcessSlice discards slices and P frames are not emitted. Any parameter set or
	/// intra frame clears it, and Reset or an unknown frame type sets it again.
	/// </summary>
	bool _waitingForIntra = true;
	/// <summary>
	/// Type of the most recently parsed slice; CreateFrame uses only this value to decide which
	/// kind of frame to build.
	/// </summary>
	HevcSliceType _currentSliceType = HevcSliceType.Undefined;
	/// <summary>
	/// Holds the latest parameter set for each id; a repeated id with identical bytes leaves both
	/// the entry and the changed flag untouched.
	/// </summary>
	readonly Dictionary<int, NaluBuffer> _vpsById = new Dictionary<int, NaluBuffer>( );
	readonly Dictionary<int, NaluBuffer> _spsById = new Dictionary<int, NaluBuffer>( );
	readonly Dictionary<int, NaluBuffer> _ppsById = new Dictionary<int, NaluBuffer>( );
	/// <summary>
	/// Holds one handler per packetization mode; GetPayloadHandler creates each on first use and
	/// keeps it for the object's lifetime.
	/// </summary>
	readonly Dictionary<RtspHevcPacketizationMode, RtpPayloadHandler> _payloadHandlers =
		new Dictionary<RtspHevcPacketizationMode, RtpPayloadHandler>( );
	readonly FrameBuffer _frameBuffer;
	readonly HevcRtpUnpacker _rtpUnpacker;

	public H265VCLOnlyPacketizer( IBytesMemoryManager memoryManager, Func<byte[], int, int, bool> naluFilter = null )
	{
		_memoryManager = memoryManager;
		_naluFilter = naluFilter;
		_frameBuffer = new FrameBuffer( 10 );
		_rtpUnpacker = new HevcRtpUnpacker( );
	}

	public void Depacketize( byte[] buffer, int offset, int length )
	{
		// The first byte of the payload header holds the type field in the same position as a NAL
		// unit header, so the same extraction yields the packetization mode.
		var mode = ( RtspHevcPacketizationMode )GetNaluType( buffer[ offset ] );
		if ( mode >= RtspHevcPacketizationMode.AP && mode <= RtspHevcPacketizationMode.PACI )
		{
			ProcessAggregatedPacket( buffer, offset, length );
		}
		else
		{
			GetPayloadHandler( mode ).ProcessPacket( buffer, offset, length );
		}
	}

	/// <summary>
	/// The unpacker splits AP, FU and PACI payloads into chunks, and each chunk goes to that mode's
	/// handler; any other mode falls back to single NAL unit processing.
	/// </summary>
	void ProcessAggregatedPacket( byte[] buffer, int offset, int length )
	{
		var mode = ( RtspHevcPacketizationMode )GetNaluType( buffer[ offset ] );
		IEnumerable<ByteDataChunk> chunks;
		switch ( mode )
		{
			case RtspHevcPacketizationMode.AP:
				chunks = _rtpUnpacker.ParseAggregationPacket( buffer, offset, length, 0 );
				break;
			case RtspHevcPacketizationMode.FU:
				chunks = _rtpUnpacker.ParseFragmentationUnit( buffer, offset, length, 0 );
				break;
			case RtspHevcPacketizationMode.PACI:
				chunks = _rtpUnpacker.ParsePaciPacket( buffer, offset, length );
				break;
			default:
				ProcessSingleNalu( buffer, offset, length );
				return;
		}

		var handler = GetPayloadHandler( mode );
		foreach ( var chunk in chunks )
		{
			var chunkBuffer = chunk.Buffer;
			var chunkOffset = chunk.BeginOffset;
			var chunkLength = chunk.Length;
			handler.ProcessPacket( chunkBuffer, chunkOffset, chunkLength );
		}
	}

	RtpPayloadHandler GetPayloadHandler( RtspHevcPacketizationMode mode )
	{
		var handler = default( RtpPayloadHandler );
		if ( !_payloadHandlers.TryGetValue( mode, out handler ) )
		{
			// Only the default mode gets ProcessAggregatedPacket as its callback, and every other
			// mode feeds ProcessSingleNalu. Each handler gets its own ReassemblyBuffer.
			handler = new RtpPayloadHandler( mode == default( RtspHevcPacketizationMode ) ? ( Action<byte[], int, int> )ProcessAggregatedPacket : ProcessSingleNalu, new ReassemblyBuffer( ), LongStartCode );
			_payloadHandlers.Add( mode, handler );
		}

		return handler;
	}

	public void ProcessSingleNalu( byte[] buffer, int offset, int length )
	{
		// Empty input is dropped before the header byte is read.
		if ( length < 1 || _naluFilter != null && !_naluFilter( buffer, offset, length ) )
			return;

		var naluType = GetNaluType( buffer[ offset ] );
		// NAL types not listed here, such as AUD or reserved values, are ignored and never reach
		// the frame buffer.
		switch ( naluType )
		{
			case HevcNaluType.NAL_VPS:
				ProcessVps( buffer, offset, length );
				break;
			case HevcNaluType.NAL_SPS:
				ProcessSps( buffer, offset, length );
				break;
			case HevcNaluType.NAL_PPS:
				ProcessPps( buffer, offset, length );
				break;
			case HevcNaluType.NAL_SEI_PREFIX:
			case HevcNaluType.NAL_SEI_SUFFIX:
				ProcessSei( buffer, offset, length );
				break;
			case HevcNaluType.NAL_TRAIL_N:
			case HevcNaluType.NAL_TRAIL_R:
			case HevcNaluType.NAL_TSA_N:
			case HevcNaluType.NAL_TSA_R:
			case HevcNaluType.NAL_STSA_N:
			case HevcNaluType.NAL_STSA_R:
			case HevcNaluType.NAL_RADL_N:
			case HevcNaluType.NAL_RADL_R:
			case HevcNaluType.NAL_RASL_N:
			case HevcNaluType.NAL_RASL_R:
			case HevcNaluType.NAL_BLA_W_LP:
			case HevcNaluType.NAL_BLA_W_RADL:
			case HevcNaluType.NAL_BLA_N_LP:
			case HevcNaluType.NAL_IDR_W_RADL:
			case HevcNaluType.NAL_IDR_N_LP:
			case HevcNaluType.NAL_CRA_NUT:
				ProcessSlice( buffer, offset, length );
				break;
		}
	}

	void ProcessVps( byte[] buffer, int offset, int length )
	{
		var vps = VpsParser.Parse( buffer, offset, length );
		UpdateParameterSet( vps, vps.VpsId, _vpsById );
		// The parameter set goes into the current frame behind a 4-byte start code, after being
		// cached for later intra frames.
		_frameBuffer.Append( LongStartCode );
		_frameBuffer.Append( buffer, offset, length );
	}	void ProcessSps( byte[] buffer, int offset, int length )
	{
		var sps = SpsParser.Parse( buffer, offset, length );
		UpdateParameterSet( sps, sps.Id, _spsById );
		_frameBuffer.Append( LongStartCode );
		_frameBuffer.Append( buffer, offset, length );
	}	void ProcessPps( byte[] buffer, int offset, int length )
	{
		var pps = PpsParser.Parse( buffer, offset, length );
		UpdateParameterSet( pps, pps.Id, _ppsById );
		_frameBuffer.Append( LongStartCode );
		_frameBuffer.Append( buffer, offset, length );
	}	void ProcessSei( byte[] buffer, int offset, int length )
	{
		// SEI units get the 3-byte start code.
		_frameBuffer.Append( _shortStartCode );
		_frameBuffer.Append( buffer, offset, length );
	}	void ProcessSlice( byte[] buffer, int offset, int length )
	{
		// SliceParser needs the cached PPS and SPS, so slices that arrive while the object is
		// waiting are dropped without parsing.
		if ( !_waitingForIntra )
		{
			var slice = SliceParser.Parse( buffer, offset, length, _ppsById, _spsById );
			_currentSliceType = slice.SliceType;
			// The first slice of a picture gets the 4-byte start code, and later slices of the
			// same picture get the 3-byte one.
			if ( slice.IsFirstSliceInPicture )
			{
				_frameBuffer.Append( LongStartCode );
			}
			else
			{
				_frameBuffer.Append( _shortStartCode );
			}

			_frameBuffer.Append( buffer, offset, length );
		}
	}

	public static HevcNaluType GetNaluType( int headerByte )
	{
		// Takes bits 1..6 of the first header byte. For example, 0x40 gives (64>>1)&63 = 32 (VPS),
		// and 0x26 gives (38>>1)&63 = 19 (IDR_W_RADL).
		return ( HevcNaluType )( ( headerByte >> 1 ) & 63 );
	}

	/// <summary>
	/// Returns null when the buffer is empty or when CreateFrame builds no frame. In the second
	/// case the buffer is still cleared, so its bytes are discarded.
	/// </summary>
	public RawHevcFrame GetNextFrame( )
	{
		if ( _frameBuffer.Length == 0 )
			return null;

		var frame = CreateFrame( );
		_frameBuffer.Clear( );
		return frame;
	}

	void UpdateParameterSet( NaluBuffer parameterSet, int id, Dictionary<int, NaluBuffer> parameterSets )
	{
		// Any parameter set ends the wait, so the slices that follow are parsed.
		_waitingForIntra = false;
		var existing = default( NaluBuffer );
		if ( !parameterSets.TryGetValue( id, out existing ) )
		{
			_parameterSetsChanged = true;
			parameterSets.Add( id, parameterSet );
		}
		else if ( !BufferSearcher.AreEqual( existing.Data, 0, existing.Length, parameterSet.Data, 0, parameterSet.Length ) )
		{
			_parameterSetsChanged = true;
			parameterSets[ id ] = parameterSet;
		}
	}

	RawHevcFrame CreateFrame( )
	{
		var chunk = _frameBuffer.ToChunk( );
		// The referenced bytes are created before the slice type is checked, including on the
		// paths that return null.
		var bytes = _memoryManager.CreateReferencedBytesFrom( chunk.Buffer, chunk.BeginOffset, chunk.Length );
		switch ( _currentSliceType )
		{
			case HevcSliceType.PredictedSlice:
				if ( _waitingForIntra )
				{
					return null;
				}

				if ( ++_framesSinceIntra > StreamSettings.MaxGovSize )
				{
					throw new DataSizeOutOfRangeException( "Слишком большой размер GOV (более " + StreamSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры." );
				}
				else
				{
					return new RawHevcPFrame( bytes );
				}
			case HevcSliceType.IntraSlice:
				_waitingForIntra = false;
				BuildParameterSets( );
				_framesSinceIntra = 0;
				return new RawHevcIFrame( bytes, _parameterSets );
		}

		// Reached for Undefined or any other slice type, for example when only parameter sets or
		// SEI were buffered. The object then waits again and drops slices until the next parameter
		// set arrives.
		ErrorLogger.Log( string.Format( "Неверный тип кадра: {0}", _currentSliceType ) );
		_waitingForIntra = true;
		return null;
	}

	void BuildParameterSets( )
	{
		if ( _parameterSetsChanged )
		{
			var vpsSize = LongStartCode.Length * _vpsById.Count + _vpsById.Values.Sum( ( x ) =>
			{
				return x.Length;
			} );

			var spsSize = LongStartCode.Length * _spsById.Count + _spsById.Values.Sum( ( x ) =>
			{
				return x.Length;
			} );

			var ppsSize = LongStartCode.Length * _ppsById.Count + _ppsById.Values.Sum( ( x ) =>
			{
				return x.Length;
			} );

			var totalSize = vpsSize + spsSize + ppsSize;
			_parameterSets = new byte[ totalSize ];
			int position = 0;
			foreach ( var parameterSet in _vpsById.Values )
			{
				Buffer.BlockCopy( LongStartCode, 0, _parameterSets, position, LongStartCode.Length );
				position += LongStartCode.Length;
				Buffer.BlockCopy( parameterSet.Data, 0, _parameterSets, position, parameterSet.Length );
				position += parameterSet.Length;
			}

			foreach ( var parameterSet in _spsById.Values )
			{
				Buffer.BlockCopy( LongStartCode, 0, _parameterSets, position, LongStartCode.Length );
				position += LongStartCode.Length;
				Buffer.BlockCopy( parameterSet.Data, 0, _parameterSets, position, parameterSet.Length );
				position += parameterSet.Length;
			}

			foreach ( var parameterSet in _ppsById.Values )
			{
				Buffer.BlockCopy( LongStartCode, 0, _parameterSets, position, LongStartCode.Length );
				position += LongStartCode.Length;
				Buffer.BlockCopy( parameterSet.Data, 0, _parameterSets, position, parameterSet.Length );
				position += parameterSet.Length;
			}
		}

		_parameterSetsChanged = false;
	}

	/// <summary>
	/// The parameter set caches and the changed flag are kept, so the next intra frame still
	/// carries the sets seen before the reset.
	/// </summary>
	public void Reset( )
	{
		_waitingForIntra = true;
		_frameBuffer.Clear( );
		_currentSliceType = HevcSliceType.Undefined;
		_rtpUnpacker.Reset( );
	}
}
