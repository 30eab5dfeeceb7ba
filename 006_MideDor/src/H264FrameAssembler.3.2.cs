using System;
using System.Collections.Generic;

using Basic.Parsing.ContentLevel.H264;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class H264FrameAssembler
{
	public delegate void FrameReceivedHandler( RawH264Frame _frame );
	public FrameReceivedHandler FrameReceived;
	#region variables as class members
	protected IBytesMemoryManager BytesMemoryManager;
	
	/// <summary>
	/// SPS bytes followed by PPS bytes, each with its 4-byte prefix, accepted only once
	/// ParameterSetParser parses them; null until then.
	/// </summary>
	protected byte[] SpecInitData;
	
	protected RawFrame[] RawFrames;
	protected long preGOPposition;
	
	protected long PendingBytes;
	protected long SequenceNumber;
	protected long GovCounter;
	
	private int _parsePosition;
	private int _sliceType;
	
	/// <summary>
	/// Last SPS and PPS units as received, start code included; they are replaced only when the
	/// incoming bytes differ.
	/// </summary>
	private byte[] _spec;
	private byte[] _specPPS;
	
	private int _unitHeaderPosition;
	private bool _isStartHeaderSlice;
	private int _parsingPosition;
	
	protected bool AwaitingIFrame = true;
	
	protected SliceHeaderParser NalParser = new SliceHeaderParser();
	protected SliceHeaderParser ParameterSetParser = new SliceHeaderParser();
	
	private FrameBuffer _frameBuffer = new FrameBuffer();
	#endregion
	
	public H264FrameAssembler()
	{
		BytesMemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager( 16*1024*1024, 512*1024 );
		RawFrames = new RawFrame[ 512 ];
	}
	
	public void Reset()
	{
		// A new NalParser is not set up with parameter sets, so slices are ignored until a fresh
		// SPS and PPS pass through UpdateSpecInitData.
		AwaitingIFrame = true;
		
		_spec = null;
		_specPPS = null;
		SpecInitData = null;
		NalParser = new SliceHeaderParser();
		_frameBuffer = new FrameBuffer();
	}
	
	/// <summary>
	/// Holds the pieces of one frame; NALsliceType stays -1 until a slice header has been parsed
	/// into it.
	/// </summary>
	public class FrameBuffer
	{
		public byte[] SpecInitData;
		public List<ServicesFunctions.NalSegment> Segments = new List<ServicesFunctions.NalSegment>();
		public int NALsliceType = -1;
		
		public FrameBuffer() {
		}
		
		public FrameBuffer( byte[] specInit ) {
			SpecInitData = specInit;
		}
	}
	
	/// <summary>
	/// Turns 3-byte start codes into 4-byte ones: each item is a zero byte followed by the bytes
	/// from one separator up to the next, or up to the end. For 00 00 01 67 AA 00 00 01 68 BB the
	/// items are 00 00 00 01 67 AA and 00 00 00 01 68 BB.
	/// </summary>
	public static List<byte[]> SplitNalUnits( byte[] bytesFrame )
	{
		byte[] separator = {0x00, 0x00, 0x01};
		var result = new List<byte[]>( 4 );
		if ( bytesFrame==null || separator==null || bytesFrame.Length < 1 || separator.Length < 1 )
			return result;
		
		int start = ServicesFunctions.IndexOfSequence( bytesFrame, separator, 0, bytesFrame.Length );
		int next;
		
		while( start>=0 ){
			if ( (start+separator.Length)>bytesFrame.Length ) break;
			
			 next = ServicesFunctions.IndexOfSequence( bytesFrame, separator, start + separator.Length, bytesFrame.Length - start - separator.Length );
			
			if ( next>0 ) {
				var item = new byte[ next-start+1 ];
				item[0] = 0x00;
				System.Buffer.BlockCopy( bytesFrame, start, item, 1, item.Length-1 );
				result.Add( item );
			}else{
				var item = new byte[ bytesFrame.Length-start+1 ];
				item[0] = 0x00;
				System.Buffer.BlockCopy( bytesFrame, start, item, 1, item.Length-1 );
				result.Add( item );
			}
			start = next;
		}
		
		return( result );
	}
	
	protected int GetNalType( byte[] data, int position )
	{
		// NAL type is the low five bits of the header byte: 0x65 gives 5, 0x67 gives 7.
		return data[ position ] & 0x1F;
	}
	
	private void UpdateSpecInitData()
	{
		byte[] joinSpecInit = new byte[ _spec.Length + _specPPS.Length ];
		System.Buffer.BlockCopy( _spec, 0, joinSpecInit, 0, _spec.Length );
		System.Buffer.BlockCopy( _specPPS, 0, joinSpecInit, _spec.Length, _specPPS.Length );
		// Nothing is stored unless the joined SPS+PPS parse returns 0; otherwise the previous
		// SpecInitData stays in use.
		if ( ParameterSetParser.ParseSpecInit( joinSpecInit ) == 0 ){
			SpecInitData = joinSpecInit;
			_frameBuffer.SpecInitData = SpecInitData;
			NalParser.ParseSpecInit( SpecInitData );
		}
	}
	
	protected void EmitFrame( FrameBuffer frameBuffer, Guid ES, ref long cbs )
	{
		if (frameBuffer.NALsliceType == -1){
			Logger.Warning("frameBuffer.NALsliceType == -1");
			return;
		}
		if (frameBuffer.SpecInitData == null){
			Logger.Warning("frameBuffer.SpecInitData == null");
			return;
		}
		
		var type = SliceHeaderParser.ToFrameType(frameBuffer.NALsliceType);
		#region makeframe
		int frameLength = 0;
		if (type == H264_FrameTypes.Frame_IFrame){
			frameLength += frameBuffer.SpecInitData.Length;
		}
		
		foreach (var nalunitpart in frameBuffer.Segments){
			frameLength += nalunitpart._length;
		}
		
		byte[] frame = null;
		frame = new byte[frameLength];
		
		int position = 0;
		if (type == H264_FrameTypes.Frame_IFrame){
			System.Buffer.BlockCopy( frameBuffer.SpecInitData, 0, frame, position, frameBuffer.SpecInitData.Length );
			position += frameBuffer.SpecInitData.Length;
		}
		foreach (var nalunitpart in frameBuffer.Segments){
			System.Buffer.BlockCopy( nalunitpart._data, nalunitpart._position, frame, position, nalunitpart._length );
			position += nalunitpart._length;
		}
		#endregion
		
		RawH264Frame raw = null;
		
		switch( type ){
			case H264_FrameTypes.Frame_PFrame:
				if (!AwaitingIFrame){
					var p = new RawH264PFrame( BytesMemoryManager.CreateReferencedBytesFrom( frame ) );
					// Each P frame increments GovCounter and throws once it exceeds the allowed
					// GOV length.
					raw = _preGOP_P_Dequeue( p );
				}
				break;
			case H264_FrameTypes.Frame_IFrame:
				var i = new RawH264IFrame( BytesMemoryManager.CreateReferencedBytesFrom( frame ) );
				raw = AttachParameterSets( i );
				AwaitingIFrame = false;
				break;
			case H264_FrameTypes.Frame_BFrame:
				throw new Exception ( "Неверный тип КАДРА : тип кадра = B");
			default:
				throw new Exception ( "Неверный тип КАДРА (кадр не является I, P, B)");
		}
		
		if (raw != null){
			FrameReceived.Invoke(raw);
		}
	}
	
	public void ProcessNalUnit( byte[] data, int offset, int count, bool isLastPacket, Guid ESUID, ref long ExecutionSequenceNumber )
	{
		// The 4-byte start code plus the NAL header byte make 5 bytes, the smallest unit that can
		// be read.
		if( data == null || count < 5 || data.Length - offset < count)
		{
			return;		// заголовок нальюнита - 5 байт
		}
		
		_unitHeaderPosition = 0;
		_isStartHeaderSlice = false;
		
		int type = GetNalType( data, offset + 4 ); 
		if ( type == 7 || type == 8 ){		// SPS, PPS
			bool state = false;
			if ( type == 7 ){
				if ( !ServicesFunctions.RegionEquals( _spec, 0, ( _spec == null ? 0 : _spec.Length ), data, offset, count ) ){
					_spec = new byte[ count ];
					Array.Copy( data, offset, _spec, 0, count );
					state = true;
				}
			}else{
				if ( !ServicesFunctions.RegionEquals( _specPPS, 0, ( _specPPS == null ? 0 : _specPPS.Length ), data, offset, count ) ){
					_specPPS = new byte[ count ];
					Array.Copy( data, offset, _specPPS, 0, count );
					state = true;
				}
			}
			// Rebuilds SpecInitData only when a changed SPS or PPS arrived and both are known, so
			// a repeated identical pair costs nothing.
			if ( state == true && _spec != null && _specPPS != null &&
					_spec.Length > 0 && _specPPS.Length > 0 )
			{
				if ( SpecInitData == null ){
					UpdateSpecInitData();
					return;
				}
				UpdateSpecInitData();
			}
			
			return; 
		}
		// Aggregation packets pass through before parameter sets are known because they can
		// themselves carry the SPS and PPS.
		if ( !NalParser.IsInitialized() && type != 24 && type != 25 ) return;
		
		int parsed = 1;
		
		switch( type ){
			#region slice
			case 5: 
			case 1: 
				// Single slices keep their start code, so the whole unit from offset becomes one
				// segment.
				parsed = NalParser.ParseSliceHeader( data, offset + 4, ref _frameBuffer.NALsliceType, ref _parsingPosition );
				_unitHeaderPosition = 0;
				break;
			#endregion
			#region skipped
			case 0: 
			case 2: 
			case 3: 
			case 4:
			case 6:
				return;
			#endregion
			#region frag header
			case 28:
				if ( data.Length - offset < 6 ) return;
				if ( ( data[ offset + 5 ] & 0x80 ) == 0x80 ){
					parsed = NalParser.ParseSliceHeader( data, offset + 5, ref _frameBuffer.NALsliceType, ref _parsingPosition );
					_unitHeaderPosition = 5;
					// Rebuilds a normal NAL header in place of the FU header: forbidden bit and
					// NRI from the FU indicator, type from the FU header. The segment then starts
					// at this byte behind a separate start-code segment.
					data[ offset + 5 ] = (byte)( ( data[ offset + 4 ] & 0xE0 ) + ( data[ offset + 5 ] & 0x1F ) );
					_isStartHeaderSlice = true;
				}else{
					// Middle and end fragments skip start code, FU indicator and FU header, so
					// only payload is appended.
					_unitHeaderPosition = 6;
				}
				break;
			case 29:
				// FU-B carries a 2-byte decoding order number after the FU header, which moves the
				// rebuilt header to offset+7 and the payload to offset+8.
				if ( data.Length - offset < 8 ) return;
				if ( ( data[ offset + 5 ] & 0x80 ) == 0x80 ){
					parsed = NalParser.ParseSliceHeader( data, offset + 7, ref _frameBuffer.NALsliceType, ref _parsingPosition );
					data[ offset + 7 ] = (byte)( ( data[ offset + 4 ] & 0xE0 ) + ( data[ offset + 5 ] & 0x1F ) );
					_isStartHeaderSlice = true;
					_unitHeaderPosition = 7;
				}else{
					_unitHeaderPosition = 8;
				}
				break;
			#endregion
			#region stap
			case 24:
			{
				int position = offset + 5;
				while ( position + 2 <= offset + count ){
					// Each aggregated unit has a big-endian 16-bit size: bytes 00 0A give 10, so a
					// 14-byte unit is built with a 00 00 00 01 prefix and processed recursively. A
					// size running past count ends the loop.
					ushort size = (ushort)( data[ position + 1 ] | data[ position ] << 8 );
					position += 2;
					if ( position + size > offset + count ) break;
					byte[] unit = new byte[ size + 4 ];
					unit[3] = 1;
					System.Buffer.BlockCopy( data, position, unit, 4, size );
					// isLastPacket is forwarded unchanged to every inner unit.
					ProcessNalUnit( unit, 0, unit.Length, isLastPacket, ESUID, ref ExecutionSequenceNumber );
					position += size;
				}
				return;
			}
			case 25:
			{
				// STAP-B has a 2-byte decoding order number before its first size field, hence
				// offset+7.
				int position = offset + 7;
				while ( position + 2 <= offset + count ){
					ushort size = (ushort)( data[ position + 1 ] | data[ position ] << 8 );
					position += 2;
					if ( position + size > offset + count ) break;
					byte[] unit = new byte[ size + 4 ];
					unit[3] = 1;
					System.Buffer.BlockCopy( data, position, unit, 4, size );
					ProcessNalUnit( unit, 0, unit.Length, isLastPacket, ESUID, ref ExecutionSequenceNumber );
					position += size;
				}
				return;
			}
			#endregion
			default:
				// Types 26, 27, 30 and 31 fall through and are appended whole.
				if ( type >= 9 && type <= 23 ) return;
				break;
	    }
	
	    if ( _isStartHeaderSlice == true ){
	    	_frameBuffer.Segments.Add( new ServicesFunctions.NalSegment( new byte[]{0, 0, 0, 1 }, 0, 4 ) );
	    }
	    
	    _frameBuffer.Segments.Add( new ServicesFunctions.NalSegment( data, offset+_unitHeaderPosition, count-_unitHeaderPosition ) );
	    
		_parsePosition = _parsingPosition;
		
		// NALsliceType is not cleared here, so the next frame keeps the previous slice type until
		// a new header is parsed.
		if ( isLastPacket ){
			EmitFrame(_frameBuffer, ESUID, ref ExecutionSequenceNumber);
			_frameBuffer.Segments.Clear();
		}
	}
	
	public void FlushFrame(Guid ESUID, ref long cbs)
	{
		// Sends whatever is buffered without waiting for a last-packet flag; nothing happens
		// without segments or parameter sets.
		if ( _frameBuffer.Segments.Count < 1 || _frameBuffer.SpecInitData == null )
			return;

		EmitFrame(_frameBuffer, ESUID, ref cbs);
		_frameBuffer.Segments.Clear();
	}
	
	protected RawH264IFrame AttachParameterSets(RawH264IFrame I) 
	{
		GovCounter = 0;
		
		I.SpecInitData = SpecInitData;
		
		return I;
	}
	
	protected RawH264PFrame _preGOP_P_Dequeue(RawH264PFrame P) 
	{
		if ( ( ++GovCounter ) > CameraSettings.MaxGovLength )
			throw new ApplicationException ("Слишком большой размер GOV (более " + CameraSettings.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
		
		return P;
	}
}
