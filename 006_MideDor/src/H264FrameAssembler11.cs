using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;

public class H264FrameAssembler11
{
	/// <summary>
	/// Holds one frame in progress: the parameter-set block, the slice byte ranges in arrival
	/// order, and the slice type. A slice type of -1 means no slice start has been parsed yet, and
	/// WriteFrame never emits such a buffer.
	/// </summary>
	public class FrameBuffer
	{
		public byte[] SpecInitData;
		public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();
		public int NalSliceType = -1;

		public FrameBuffer() { }

		public FrameBuffer(byte[] specinitdata)
		{
			SpecInitData = specinitdata;
		}
	}

	public delegate void FrameReadyHandler(RawH264Frame _frame);

	protected IBytesMemoryManager memoryManager;
	/// <summary>
	/// WriteFrame invokes this delegate directly, so a handler must be attached before any frame
	/// completes, or the call throws NullReferenceException.
	/// </summary>
	public FrameReadyHandler FrameReady;

	protected byte[] m_lastSPSPPS;
	protected RawFrame[] pendingFrames;
	protected long baseTimestamp;
	protected long m_FirstPacketTime;
	protected long m_LastPacketTime;

	private byte[] m_lastSPS;
	private byte[] m_lastPPS;

	/// <summary>
	/// Splits the content on 0,0,1 start codes and adds one zero byte before each unit, so every
	/// element starts with 0,0,0,1. Example: 00 00 01 67 AA 00 00 01 68 gives 00 00 00 01 67 AA and
	/// 00 00 00 01 68. Null or empty content gives an empty list.
	/// </summary>
	public static List<byte[]> SplitNals(byte[] content)
	{
		byte[] nalPattern = new byte[3] { 0, 0, 1 };

		List<byte[]> NALs = new List<byte[]>(4);

		if ((content == null) || (nalPattern == null) || (content.Length < 1) || (nalPattern.Length < 1))
			return NALs;

		int SearchIdx = ByteSearch.IndexOf2(content, nalPattern, 0, content.Length);
		while (SearchIdx >= 0)
		{
			if ((SearchIdx + nalPattern.Length) > content.Length)
				break;

			// Searches only past the current start code. A negative result makes this the last
			// unit, which runs to the end of the content and also ends the loop.
			int NextStartCodeIdx = ByteSearch.IndexOf2(content, nalPattern, SearchIdx + nalPattern.Length, content.Length - SearchIdx - nalPattern.Length);
			if (NextStartCodeIdx > 0)
			{
				byte[] Holder = new byte[NextStartCodeIdx - SearchIdx + 1];
				Holder[0] = 0;
				System.Buffer.BlockCopy(content, SearchIdx, Holder, 1, Holder.Length - 1);
				NALs.Add(Holder);
			}
			else
			{
				byte[] Holder = new byte[content.Length - SearchIdx + 1];
				Holder[0] = 0;
				System.Buffer.BlockCopy(content, SearchIdx, Holder, 1, Holder.Length - 1);
				NALs.Add(Holder);
			}

			SearchIdx = NextStartCodeIdx;
		}

		return NALs;
	}

	protected bool waitingForKeyFrame = true;

	protected SliceHeaderParser headerParser = new SliceHeaderParser();
	protected SliceHeaderParser m_lastSPSPPSBuffer = new SliceHeaderParser();
	private FrameBuffer m_InternalFrameBuffer = new FrameBuffer();

	public H264FrameAssembler11()
	{
		memoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 524288);
		pendingFrames = new RawFrame[512];
	}

	public void Reset()
	{
		waitingForKeyFrame = true;
		m_lastSPS = null;
		m_lastPPS = null;
		m_lastSPSPPS = null;
		headerParser = new SliceHeaderParser();
		m_lastSPSPPSBuffer = new SliceHeaderParser();
		m_InternalFrameBuffer = new FrameBuffer();
	}

	/// <summary>
	/// The low five bits of the NAL header byte give the unit type, for example 0x65 &amp; 0x1F =
	/// 5.
	/// </summary>
	protected int NalUnitType(byte[] _nal, int _offset)
	{
		return _nal[_offset] & 0x1f; //00011111
	}

	/// <summary>
	/// Joins SPS and PPS into one block. Only when m_lastSPSPPSBuffer.Compare returns 0 does that
	/// block become the current init data and go to the header parser.
	/// </summary>
	private void SaveSPSPPS()
	{
		byte[] specInitData = new byte[m_lastSPS.Length + m_lastPPS.Length];
		System.Buffer.BlockCopy(m_lastSPS, 0, specInitData, 0, m_lastSPS.Length);
		System.Buffer.BlockCopy(m_lastPPS, 0, specInitData, m_lastSPS.Length, m_lastPPS.Length);

		if (m_lastSPSPPSBuffer.Compare(specInitData) == 0)
		{
			m_lastSPSPPS = specInitData;
			m_InternalFrameBuffer.SpecInitData = m_lastSPSPPS;
			headerParser.Compare(m_lastSPSPPS);
		}
	}

	protected void WriteFrame(FrameBuffer _buffer, Guid _storageID, ref long _packetTime)
	{
		//пропускаем кадры без начала...
		if (_buffer.NalSliceType == -1)
		{
			Logger.Log("frameBuffer.NALsliceType == -1");
			return;
		}

		if (_buffer.SpecInitData == null)
		{
			Logger.Log("frameBuffer.SpecInitData == null");
			return;
		}

		H264_FrameTypes h264FrameType = SliceHeaderParser.ToFrameType(_buffer.NalSliceType);

		int FrameDataLength = 0;

		if (h264FrameType == H264_FrameTypes.I)
			FrameDataLength += _buffer.SpecInitData.Length;

		foreach (ByteSearch.ByteSegment segment in _buffer.Segments)
			FrameDataLength += segment.Count;

		byte[] NewFrameData = null;
		NewFrameData = new byte[FrameDataLength];
		int Offset = 0;

		if (h264FrameType == H264_FrameTypes.I)
		{
			System.Buffer.BlockCopy(_buffer.SpecInitData, 0, NewFrameData, Offset, _buffer.SpecInitData.Length);
			Offset += _buffer.SpecInitData.Length;
		}


		foreach (ByteSearch.ByteSegment _segment in _buffer.Segments)
		{
			System.Buffer.BlockCopy(_segment.Array, _segment.Offset, NewFrameData, Offset, _segment.Count);
			Offset += _segment.Count;
		}

		RawH264Frame new_frame = null;
		switch (h264FrameType)
		{
			case H264_FrameTypes.P:
				//принудительно пропускаем все до первого I кадра
				if (!waitingForKeyFrame)
				{
					RawH264PFrame pframe = new RawH264PFrame(memoryManager.CreateReferencedBytesFrom(NewFrameData));
					new_frame = prepareNewPFrame(pframe);
				}
				break;
			case H264_FrameTypes.I:
				RawH264IFrame iframe = new RawH264IFrame(memoryManager.CreateReferencedBytesFrom(NewFrameData));
				new_frame = prepareNewIFrame(iframe);
				waitingForKeyFrame = false;
				break;
			case H264_FrameTypes.B:
				throw new Exception("Неверный тип КАДРА : тип кадра = B");
			default:
				Logger.Log("Неверный тип КАДРА (кадр " + _packetTime + " не является I, P, B)");
				break;
		}

		if (new_frame != null)
		{
			FrameReady(new_frame);
		}
	}

	/// <summary>
	/// Parse state for a single call, kept in fields. InsertOffset is the number of bytes after
	/// _offset to skip when queuing, and IsMultiSlice marks a fragment start that needs its own
	/// start code.
	/// </summary>
	int SliceType = 0;
	int lastSliceType = 0;
	int InsertOffset = 0;
	bool IsMultiSlice = false;

	/// <summary>
	/// The first four bytes are a prefix that unfragmented slices keep. _savePriority marks the
	/// last packet of a frame and makes the method emit the frame and reset the buffer.
	/// </summary>
	public void AppendRTP(byte[] _payload, int _offset, int _length, bool _savePriority, Guid _storageID, ref long _packetTime)
	{
		if ((_payload == null) || (_length < 5) || (_payload.Length - _offset < _length))
			return;

		InsertOffset = 0;
		IsMultiSlice = false;
		int NalType = NalUnitType(_payload, _offset + 4);
		// SPS and PPS are stored only when their bytes differ from the saved copy. The combined
		// block is rebuilt once both are non-empty, and these packets never enter the frame
		// buffer.
		if ((NalType == 7) || (NalType == 8))
		{
			bool HasChange = false;
			if (NalType == 7)
			{
				if (!ByteSearch.RangeEquals(m_lastSPS, 0, ((m_lastSPS == null) ? 0 : m_lastSPS.Length), _payload, _offset, _length))
				{
					m_lastSPS = new byte[_length];
					Array.Copy(_payload, _offset, m_lastSPS, 0, _length);
					HasChange = true;
				}
			}
			else
			{
				if (!ByteSearch.RangeEquals(m_lastPPS, 0, ((m_lastPPS == null) ? 0 : m_lastPPS.Length), _payload, _offset, _length))
				{
					m_lastPPS = new byte[_length];
					Array.Copy(_payload, _offset, m_lastPPS, 0, _length);
					HasChange = true;
				}
			}

			if (HasChange && (m_lastSPS != null) && (m_lastPPS != null) && (m_lastSPS.Length != 0) && (m_lastPPS.Length != 0))
			{
				if (m_lastSPSPPS == null)
					SaveSPSPPS();
				else
					SaveSPSPPS();
			}

			return;
		}

		// Aggregates always pass this check, so each inner unit is tested when it comes back in.
		// Other units go on only while IsNeedInitData returns true.
		if (!headerParser.IsNeedInitData() && NalType != 24 && NalType != 25)
			return;

		int status = 1;
		if (NalType == 5 || NalType == 1)
		{
			// A non-zero status, or a payload shorter than 7 bytes, drops the packet.
			status = headerParser.GetNalInfo(_payload, _offset + 4, ref m_InternalFrameBuffer.NalSliceType, ref SliceType);
			if (_length < 7 || status != 0)
				return;

			InsertOffset = 0;
		}
		else if (NalType == 6) //SEI Ignored
		{
			return;
		}
		else if ((NalType == 0) || (NalType == 2) || (NalType == 3) || (NalType == 4) || (NalType >= 9 && NalType <= 23))
		{
			Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + NalType);
			return;
		}
		else if (NalType == 28) //FU
		{
			if (_length < 6) //<6 is fault
				return;

			// On a start fragment the FU header byte is overwritten with a rebuilt NAL header: the
			// top three bits (0xE0) of the FU indicator plus the type bits of the FU header. An
			// indicator of 0x7C with a header of 0x85 gives 0x65. Queuing from offset 5 then
			// yields a normal NAL unit.
			if (((_payload[_offset + 5] & 0x80) == 0x80))// &&  Start fragment
			{
				status = headerParser.GetNalInfo(_payload, _offset + 5, ref m_InternalFrameBuffer.NalSliceType, ref SliceType);

				InsertOffset = 5;
				_payload[_offset + 5] = (byte)((_payload[_offset + 4] & 0xE0) + (_payload[_offset + 5] & 0x1F));
				IsMultiSlice = true;
			}
			else if (((_payload[_offset + 5] & 0x40) == 0x40)) // End fragment
			{
				// Middle and end fragments skip the prefix, the FU indicator and the FU header, so
				// only their payload is appended.
				InsertOffset = 6;
			}
			else
			{
				InsertOffset = 6;
			}
		}
		else if (NalType == 24) //STAP-A
		{
			// Each inner unit is a 16-bit big-endian size followed by that many bytes, so 0x00
			// 0x0A gives 10. A unit that runs past the packet stops the loop.
			int NaluOffset = _offset + 5;
			while (NaluOffset + 2 <= _offset + _length)
			{

				ushort LENGTH_SIZE = (ushort)((_payload[NaluOffset + 1] << 0) | (_payload[NaluOffset + 0] << 8));
				NaluOffset += 2;

				if (NaluOffset + LENGTH_SIZE > _offset + _length) break;

				// Builds the four-byte prefix layout that AppendRTP expects. Only the unit that
				// ends the packet inherits _savePriority.
				byte[] tmpNALUnit = new byte[LENGTH_SIZE + 4];
				tmpNALUnit[3] = 1;
				System.Buffer.BlockCopy(_payload, NaluOffset, tmpNALUnit, 4, (int)LENGTH_SIZE);
				AppendRTP(tmpNALUnit, 0, tmpNALUnit.Length, _savePriority && NaluOffset + LENGTH_SIZE >= _offset + _length, _storageID, ref _packetTime);
				NaluOffset += LENGTH_SIZE;
			}

			return;
		}
		else if (NalType == 29) //FU-B
		{
			// FU-B has two extra bytes after the FU header, so the rebuilt header goes into byte 7
			// and continuation data starts at byte 8.
			if (_length < 8) //<8 is fault
				return;

			if (((_payload[_offset + 5] & 0x80) == 0x80))// &&  Start fragment
			{
				status = headerParser.GetNalInfo(_payload, _offset + 7, ref m_InternalFrameBuffer.NalSliceType, ref SliceType);

				_payload[_offset + 7] = (byte)((_payload[_offset + 4] & 0xE0) + (_payload[_offset + 5] & 0x1F));
				IsMultiSlice = true;
				InsertOffset = 7;
			}
			else if (((_payload[_offset + 5] & 0x40) == 0x40)) //End fragment
			{
				InsertOffset = 8;
			}
			else
			{
				InsertOffset = 8;
			}
		}
		else if (NalType == 25) //STAP-B
		{
			// STAP-B has two extra bytes after its header, so its units start at offset 7 instead
			// of 5.
			int NaluOffset = _offset + 7;

			while (NaluOffset + 2 <= _offset + _length)
			{

				ushort LENGTH_SIZE = (ushort)((_payload[NaluOffset + 1] << 0) | (_payload[NaluOffset + 0] << 8));
				NaluOffset += 2;

				if (NaluOffset + LENGTH_SIZE > _offset + _length) break;

				byte[] tmpNALUnit = new byte[LENGTH_SIZE + 4];
				tmpNALUnit[3] = 1;
				System.Buffer.BlockCopy(_payload, NaluOffset, tmpNALUnit, 4, (int)LENGTH_SIZE);
				AppendRTP(tmpNALUnit, 0, tmpNALUnit.Length, _savePriority && NaluOffset + LENGTH_SIZE >= _offset + _length, _storageID, ref _packetTime);
				NaluOffset += LENGTH_SIZE;
			}

			return;
		}


		// The prefix of a fragment start was skipped, so a 0,0,0,1 start code is queued ahead of
		// it.
		if (IsMultiSlice)
			m_InternalFrameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));

		m_InternalFrameBuffer.Segments.Add(new ByteSearch.ByteSegment(_payload, _offset + InsertOffset, _length - InsertOffset));

		lastSliceType = SliceType;

		// After the last packet of a frame, the frame is emitted. The slice type is then reset to
		// -1, so the next frame must begin with a parsed slice.
		if (_savePriority)
		{//Последний слайс в фрейме
			WriteFrame(m_InternalFrameBuffer, _storageID, ref _packetTime);
			m_InternalFrameBuffer.Segments.Clear();
			m_InternalFrameBuffer.NalSliceType = -1;
		}
	}

	/// <summary>
	/// Flushes the queued segments when segments and init data are both present. Unlike the path in
	/// AppendRTP, it clears the segments but leaves NalSliceType unchanged.
	/// </summary>
	public void WriteFrame(Guid _storageID, ref long _packetTime)
	{
		if (m_InternalFrameBuffer.Segments.Count < 1 || m_InternalFrameBuffer.SpecInitData == null)
			return;

		WriteFrame(m_InternalFrameBuffer, _storageID, ref _packetTime);
		m_InternalFrameBuffer.Segments.Clear();
	}

	protected RawH264IFrame prepareNewIFrame(RawH264IFrame iframe)
	{
		govFrameCount = 0;
		iframe.SpecInitData = m_lastSPSPPS;
		return iframe;
	}

	protected long govFrameCount = 0;  // N in G(N)OP

	protected RawH264PFrame prepareNewPFrame(RawH264PFrame pframe)
	{
		if (++govFrameCount > CameraSettings.MaxGovSize)
			throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
		return pframe;
	}
}
