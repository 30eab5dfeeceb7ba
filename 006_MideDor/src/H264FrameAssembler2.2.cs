using Basic;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;

public class H264FrameAssembler2
{
	/// <summary>
	/// Cuts a byte stream at every 00 00 01 pattern and adds one leading zero, so each piece starts
	/// with 00 00 00 01. For example, with patterns at 0 and 5 in a 9-byte buffer, the first piece
	/// is 5-0+1=6 bytes and the last is 9-5+1=5.
	/// </summary>
	static public List<byte[]> SplitNalUnits(byte[] buf)
	{
		List<byte[]> result = new List<byte[]>(4);
		{
			List<byte> packetHeader = new List<byte>() { 0, 0, 1 };
			if (buf == null || packetHeader == null || buf.Length < 1 || packetHeader.Count < 1) return result;

			int index = _9jssuMOBdrg7FXZsd82LRSXpeeG.IndexOfSequence(buf, packetHeader.ToArray(), 0, buf.Length);
			while (index >= 0 && index + packetHeader.Count <= buf.Length)
			{
				int nextindex = _9jssuMOBdrg7FXZsd82LRSXpeeG.IndexOfSequence(buf, packetHeader.ToArray(), index + packetHeader.Count, buf.Length - index - packetHeader.Count);
				if (nextindex > 0)
				{
					byte[] b = new byte[nextindex - index + 1];
					b[0] = 0;
					Buffer.BlockCopy(buf, index, b, 1, b.Length - 1);
					result.Add(b);
				}
				else
				{
					byte[] b = new byte[buf.Length - index + 1];
					b[0] = 0;
					Buffer.BlockCopy(buf, index, b, 1, b.Length - 1);
					result.Add(b);
				}
				index = nextindex;
			}
		}
		return result;
	}

	/// <summary>
	/// Буфер камеры для кадров сырых.
	/// </summary>
	protected IBytesMemoryManager BytesMemoryManager;
	public FrameHandler FrameCallback;

	public delegate void FrameHandler(RawH264Frame frame);

	protected byte[] SpecInitData = null;

	/// <summary>
	/// Unused below; the frame buffers are allocated from BytesMemoryManager instead.
	/// </summary>
	protected RawFrame[] RawFrames = null;
	protected Int64 FirstTimestamp;
	protected Int64 LastTimestamp;
	protected Int64 ElapsedTicks;

	protected Int64 GopFrameCount = 0;

	private int _lastSliceField;
	private int _nalSliceType;
	private byte[] _sps;
	private byte[] _pps;
	private int _payloadOffset;
	private bool _needsStartCode;
	private int _sliceField;

	protected bool AwaitingIFrame = true;

	private AccessUnit _accessUnit = new AccessUnit();

	public H264FrameAssembler2()
	{
		// The manager is created with fixed sizes, and every emitted frame's bytes are allocated
		// from it.
		BytesMemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(
			16777216L, 524288);
		RawFrames = new Gardalor.Frames.RawFrame[512];
	}

	public  void Reset()
	{
		AwaitingIFrame = true;
		_sps = null;
		_pps = null;
		SpecInitData = null;
		SliceParser = new SliceHeaderParser();
		_accessUnit.Segments.Clear();
	}

	protected SliceHeaderParser SliceParser = new SliceHeaderParser();

	protected SliceHeaderParser ParameterSetParser = new SliceHeaderParser();

	/// <summary>
	/// The low 5 bits of the NAL header are nal_unit_type, for example 0x67 &amp; 31 = 7 (SPS).
	/// </summary>
	protected int GetNalUnitType(byte[] data, int index)
	{
		return data[index] & 31;
	}

	/// <summary>
	/// Joins the stored SPS and PPS, start codes included, and checks the result with
	/// ParameterSetParser. Only a result of 0 makes it the init data used by the access unit and by
	/// SliceParser.
	/// </summary>
	private void BuildSpecInitData()
	{
		byte[] data = new byte[_sps.Length + _pps.Length];
		Buffer.BlockCopy(_sps, 0, data, 0, _sps.Length);
		Buffer.BlockCopy(_pps, 0, data, _sps.Length, _pps.Length);
		if (ParameterSetParser._s6AVB8b9y31aXiYWhyVbFEgZD5O(data) == 0)
		{
			SpecInitData = data;
			_accessUnit.SpecInitData = SpecInitData;
			SliceParser._s6AVB8b9y31aXiYWhyVbFEgZD5O(SpecInitData);
		}
	}

	/// <summary>
	/// Frames whose slice type is still -1 (no slice header parsed), or that lack init data, are
	/// logged and dropped.
	/// </summary>
	protected void EmitFrame(AccessUnit unit, Guid sourceId, ref Int64 timestamp)
	{
		if (unit.NalSliceType == -1)
		{
			Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("frameBuffer.NALsliceType == -1");
			return;
		}
		if (unit.SpecInitData == null)
		{
			Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("frameBuffer.SpecInitData == null");
			return;
		}
		H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(unit.NalSliceType);
		bool isIFrame = frameType == H264_FrameTypes.I;

		int totalLength = isIFrame ? unit.SpecInitData.Length : 0;
		foreach (_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment segment in unit.Segments)
		{
			totalLength += segment._QRn1JITz6bS1GJGCaqMtyne6d5O;
		}

		byte[] frameData = new byte[totalLength];
		int position = 0;
		if (isIFrame)
		{
			Buffer.BlockCopy(unit.SpecInitData, 0, frameData, position, unit.SpecInitData.Length);
			position += unit.SpecInitData.Length;
		}
		foreach (_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment segment in unit.Segments)
		{
			Buffer.BlockCopy(segment._SbVYluzAhPf5Bi8vDxhgtOJ1LeZ, segment._8Cr5HwhgfiZZqbECiKeCX7bESs2, frameData, position, segment._QRn1JITz6bS1GJGCaqMtyne6d5O);
			position += segment._QRn1JITz6bS1GJGCaqMtyne6d5O;
		}

		RawH264Frame frame = null;
		switch (frameType)
		{
			case H264_FrameTypes.P:
				if (!AwaitingIFrame)
				{
					frame = CheckGopLength(new RawH264PFrame(BytesMemoryManager.CreateReferencedBytesFrom(frameData)));
				}
				break;
			case H264_FrameTypes.I:
				frame = AttachSpecInitData(new RawH264IFrame(BytesMemoryManager.CreateReferencedBytesFrom(frameData)));
				AwaitingIFrame = false;
				break;
			case H264_FrameTypes.B:
				throw new Exception("Неверный тип КАДРА : тип кадра = B");
			default:
				throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
		}
		if (frame != null)
		{
			FrameCallback(frame);
		}
	}

	/// <summary>
	/// The NAL header is at offset+4, after the start code, so fewer than 5 bytes cannot hold one.
	/// </summary>
	public void ProcessNalUnit(byte[] data, int offset, int length, bool isLast, Guid sourceId, ref Int64 timestamp)
	{
		if (data == null || length < 5 || ((data.Length - offset) < length))
		{
			return;
		}
		_payloadOffset = 0;
		_needsStartCode = false;
		int nalType = GetNalUnitType(data, offset + 4);
		if (nalType == 7 || nalType == 8)
		{

			bool changed = false;
			if (nalType == 7)
			{
				// The unit is stored with its start code, and the init data is rebuilt only when
				// an SPS or PPS differs from the stored one.
				if (!_9jssuMOBdrg7FXZsd82LRSXpeeG.RegionEquals(_sps, 0, _sps == null ? 0 : _sps.Length, data, offset, length))
				{
					_sps = new byte[length];
					Array.Copy(data, offset, _sps, 0, length);
					changed = true;
				}
			}
			else if (!_9jssuMOBdrg7FXZsd82LRSXpeeG.RegionEquals(_pps, 0, _pps == null ? 0 : _pps.Length, data, offset, length))
			{
				_pps = new byte[length];
				Array.Copy(data, offset, _pps, 0, length);
				changed = true;
			}
			if (changed && _sps != null && _pps != null && _sps.Length != 0 && _pps.Length != 0)
			{
				if (SpecInitData == null)
				{
					BuildSpecInitData();
				}
				else
				{
					BuildSpecInitData();
				}
			}
		}
		else
		{
			// Non-parameter units are dropped while this SliceParser check returns false.
			if (!SliceParser._K3V3jG3lbAEuktv3vLvk3jSkHOf())
			{
				return;
			}
			int  num = 1;
			// Single slices (1 = non-IDR, 5 = IDR) have their header parsed directly, which sets
			// the access unit's slice type.
			if (nalType == 5 || nalType == 1)
			{
				num = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(data, offset + 4,
					ref _accessUnit.NalSliceType, ref _sliceField);

				_payloadOffset = 0;
			}
			else if (nalType == 6)
			{
				return;
			}
			else if (nalType == 2 || nalType == 0 || (nalType >= 3 && nalType <= 4) || (nalType >= 9 && nalType <= 23))
			{
				return;
			}
			else if (nalType == 28)
			{
				if ((data.Length - offset) < 6)
				{
					return;
				}
				// FU-A: byte offset+4 is the FU indicator and offset+5 the FU header. The start
				// bit (128) marks the first fragment. Its NAL header is rebuilt from the
				// indicator's F/NRI bits and the header's type, for example 0x7C & 224 = 0x60 plus
				// 0x85 & 31 = 5 gives 0x65, and then a start code is added.
				if ((data[offset + 5] & 128) == 128)
				{
					num = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(data, offset + 5,
						ref _accessUnit.NalSliceType,  ref _sliceField);

					_payloadOffset = 5;
					data[offset + 5] = (byte)((int)(data[offset + 4] & 224) + (data[offset + 5] & 31));
					_needsStartCode = true;
				}
				else if ((data[offset + 5] & 64) == 64)
				{
					_payloadOffset = 6;
				}
				else
				{
					_payloadOffset = 6;
				}
			}
			else if (nalType == 24)
			{
				// STAP-A: each inner unit has a 16-bit big-endian size (0x01 0x2C means 300). It
				// is copied behind 00 00 00 01 and passed back through this method, and the loop
				// stops at a size that would run past the end.
				int pos = offset + 5;
				while (pos + 2 <= offset + length)
				{
					ushort size = (ushort)((int)data[pos + 1] | (int)data[pos] << 8);
					pos += 2;
					if ((int)size > offset + length - pos)
					{
						break;
					}
					byte[] unit = new byte[(int)(size + 4)];
					unit[3] = 1;
					Buffer.BlockCopy(data, pos, unit, 4, (int)size);
					ProcessNalUnit(unit, 0, unit.Length, isLast, sourceId, ref timestamp);
					pos = pos + (int)size;
				}
				return;
			}
			else if (nalType == 25)
			{
				// STAP-B has the same layout as STAP-A, but the first size field comes after a
				// 2-byte DON, at offset+7.
				int pos = offset + 7;
				while (pos + 2 <= offset + length)
				{
					ushort size = (ushort)((int)data[pos + 1] | (int)data[pos] << 8);
					pos += 2;
					if ((int)size > offset + length - pos)
					{
						break;
					}
					byte[] unit = new byte[(int)(size + 4)];
					unit[3] = 1;
					Buffer.BlockCopy(data, pos, unit, 4, (int)size);
					ProcessNalUnit(unit, 0, unit.Length, isLast, sourceId, ref timestamp);
					pos = pos + (int)size;
				}
				return;
			}
			else if (nalType == 29)
			{
				// FU-B puts a 2-byte DON after the FU header, so the rebuilt NAL header goes at
				// offset+7 and continuing fragments skip 8 bytes.
				if ((data.Length - offset) < 8)
				{
					return;
				}
				if ((data[offset + 5] & 128) == 128)
				{
					num = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(data, offset + 7,
						ref _accessUnit.NalSliceType, ref _sliceField);
					data[offset + 7] = (byte)((int)(data[offset + 4] & 224) + (data[offset + 5] & 31));
					_needsStartCode = true;
					_payloadOffset = 7;
				}
				else if ((data[offset + 5] & 64) == 64)
				{
					_payloadOffset = 8;
				}
				else
				{
					_payloadOffset = 8;
				}
			}

			// Only the first fragment of an FU needs a start code, because the bytes in front of
			// its rebuilt header are fragment headers and not a start code.
			if (_needsStartCode)
			{
				_accessUnit.Segments.Add(
	new _9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
			}

			_accessUnit.Segments.Add(
				new _9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment(data, offset + _payloadOffset, (int)(length - _payloadOffset)));

			_lastSliceField = _sliceField;

			if (isLast)
			{
				try
				{
					EmitFrame

					(_accessUnit, sourceId, ref timestamp);
				}
				finally
				{
					_accessUnit.Segments.Clear();
				}
			}
		}
	}

	/// <summary>
	/// Emits pending pieces when no unit was marked last. It needs at least one piece and init
	/// data.
	/// </summary>
	public void FlushFrame(Guid sourceId, ref Int64 timestamp)
	{
		if (_accessUnit.Segments.Count < 1
			|| _accessUnit.SpecInitData == null)
		{
			return;
		}
		EmitFrame(_accessUnit, sourceId, ref timestamp);
		_accessUnit.Segments.Clear();
	}

	protected RawH264IFrame AttachSpecInitData(RawH264IFrame frame)
	{
		GopFrameCount = 0;
		frame.SpecInitData = SpecInitData;
		return frame;
	}

	protected RawH264PFrame CheckGopLength(RawH264PFrame frame)
	{
		if (++GopFrameCount > _aFxs2n9PVQtIA1YCpDXepurE8Gm.MaxGovLength)
		{
			throw new ApplicationException("Слишком большой размер GOV (более " + _aFxs2n9PVQtIA1YCpDXepurE8Gm.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
		}
		return frame;
	}

	public class AccessUnit
	{
		public byte[] SpecInitData;
		public List<_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment> Segments = new List<_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment>();
		/// <summary>
		/// -1 means no slice header has been parsed yet, and EmitFrame refuses to emit in that
		/// case.
		/// </summary>
		public int NalSliceType = -1;
		public AccessUnit() {; }
		public AccessUnit(byte[] specInitData) { SpecInitData = specInitData; }
	}
}
