using Basic.Parsing.ContentLevel.H264;
using Gardalor.Frames.Video;
using System;
using System.Collections.Generic;

public class H264FrameAssembler
{
	protected Gardalor.IBytesMemoryManager MemoryManager;
	public FrameReceivedHandler FrameReceived;
	protected byte[] SpecInitData;
	protected Gardalor.Frames.RawFrame[] FramePool;
	protected long FirstTimestamp;
	protected long PreviousTimestamp;
	protected long LastTimestamp;
	protected long GovCounter;
	private int lastFrameNum;
	private int nalSliceType;
	private byte[] sps;
	private byte[] pps;
	private int headerOffset;
	private bool insertStartCode;
	/// <summary>
	/// Filled by ParseSliceHeader through ref, then copied into lastFrameNum whenever a segment is
	/// appended.
	/// </summary>
	private int frameNum;
 	/// <summary>
 	/// Example: 00 00 01 67 AA 00 00 01 68 BB gives 00 00 00 01 67 AA and 00 00 00 01 68 BB,
 	/// because each unit runs to the next three-byte start code and gets one extra leading zero.
 	/// </summary>
 	public static List<byte[]> SplitNalUnits(byte[] data)
	{
		byte[] startCode = new byte[]
		{
			0,
			0,
			1
		};
		List<byte[]> units = new List<byte[]>(4);
		if (data == null || startCode == null || data.Length < 1 || startCode.Length < 1)
		{
			return units;
		}
		{
			int start = ByteSearch.IndexOf2(data, startCode, 0, data.Length);
			while (start >= 0)
			{
				if (start + startCode.Length > data.Length)
				{
					break;
				}
				// The search begins past the current start code so it does not find the same code
				// again; a negative result means this is the last unit.
				int next = ByteSearch.IndexOf2(data, startCode, start + startCode.Length, data.Length - start - startCode.Length);
				if (next > 0)
				{
					// The extra byte holds the zero at index 0, which turns the copied 00 00 01
					// into a four-byte start code.
					byte[] unit = new byte[next - start + 1];
					unit[0] = 0;
					Buffer.BlockCopy(data, start, unit, 1, unit.Length - 1);
					units.Add(unit);
				}
				else
				{
					byte[] lastUnit = new byte[data.Length - start + 1];
					lastUnit[0] = 0;
					Buffer.BlockCopy(data, start, lastUnit, 1, lastUnit.Length - 1);
					units.Add(lastUnit);
				}
				start = next;
			}
		}
		return units;
	}
	protected bool AwaitingKeyFrame = true;
	protected SliceHeaderParser CurrentState = new SliceHeaderParser();
	/// <summary>
	/// Used only for trial parses in UpdateSpecInitData, so CurrentState parses only parameter sets
	/// that probeState accepted.
	/// </summary>
	protected SliceHeaderParser probeState = new SliceHeaderParser();
	private FrameBuffer frameBuffer = new FrameBuffer();
	public delegate void FrameReceivedHandler(Gardalor.Frames.Video.RawH264Frame _frame);
	public H264FrameAssembler()
	{
		this.MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 524288);
		this.FramePool = new Gardalor.Frames.RawFrame[512];
	}
	public void Reset()
	{
		this.AwaitingKeyFrame = true;
		this.sps = null;
		this.pps = null;
		this.SpecInitData = null;
		this.CurrentState = new SliceHeaderParser();
		this.frameBuffer.Segments.Clear();
		this.frameBuffer.SpecInitData = null;
	}
	protected int GetNalType(byte[] data, int index)
	{
		// The low five bits of the NAL header give the unit type, e.g. 0x65 gives 5 and 0x67 gives
		// 7.
		return (int)(data[index] & 31);
	}
	private void UpdateSpecInitData()
	{
		byte[] combined = new byte[this.sps.Length + this.pps.Length];
		Buffer.BlockCopy(this.sps, 0, combined, 0, this.sps.Length);
		Buffer.BlockCopy(this.pps, 0, combined, this.sps.Length, this.pps.Length);
		// Both cached arrays keep their start codes, so the combined block is SPS then PPS, each
		// with its own start code; it is kept only when the trial parse returns 0.
		if (this.probeState.ParseParameterSets(combined) == 0)
		{
			this.SpecInitData = combined;
			this.frameBuffer.SpecInitData = this.SpecInitData;
			this.CurrentState.ParseParameterSets(this.SpecInitData);
		}
	}
	protected void EmitFrame(FrameBuffer buffer, Guid sourceId, ref long timestamp)
	{
		if (buffer.NalSliceType == -1)
		{
			Logger.Log("frameBuffer.NALsliceType == -1");
			return;
		}
		if (buffer.SpecInitData == null)
		{
			Logger.Log("frameBuffer.SpecInitData == null");
			return;
		}
		H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(buffer.NalSliceType);
		int size = 0;
		if (frameType == H264_FrameTypes.I)
		{
			size += buffer.SpecInitData.Length;
		}
		foreach (ByteSearch.ByteSegment segment in buffer.Segments)
		{
			size += segment.Count;
		}
		byte[] frameData = null;
		frameData = new byte[size];
		{
			int position = 0;
			if (frameType == H264_FrameTypes.I)
			{
				Buffer.BlockCopy(buffer.SpecInitData, 0, frameData, position, buffer.SpecInitData.Length);
				position += buffer.SpecInitData.Length;
			}
			foreach (ByteSearch.ByteSegment segment in buffer.Segments)
			{
				Buffer.BlockCopy(segment.Data, segment.Offset, frameData, position, segment.Count);
				position += segment.Count;
			}
			Gardalor.Frames.Video.RawH264Frame rawH264Frame = null;
			switch (frameType)
			{
			case H264_FrameTypes.P:
				if (!this.AwaitingKeyFrame)
				{
					Gardalor.Frames.Video.RawH264PFrame pFrame = new Gardalor.Frames.Video.RawH264PFrame(this.MemoryManager.CreateReferencedBytesFrom(frameData));
					rawH264Frame = this.CheckGovLimit(pFrame);
				}
				break;
			case H264_FrameTypes.I:
			{
				Gardalor.Frames.Video.RawH264IFrame iFrame = new Gardalor.Frames.Video.RawH264IFrame(this.MemoryManager.CreateReferencedBytesFrom(frameData));
				rawH264Frame = this.InitIFrame(iFrame);
				this.AwaitingKeyFrame = false;
				break;
			}
			case H264_FrameTypes.B:
				// These throws pass through ProcessNalUnit, but its finally block still clears the
				// segments.
				throw new Exception("Неверный тип КАДРА : тип кадра = B");
			default:
				throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
			}
			if (rawH264Frame != null)
			{
				// FrameReceived must be assigned before a frame completes, since invoking a null
				// delegate throws.
				this.FrameReceived(rawH264Frame);
			}
		}
	}
	/// <summary>
	/// Units of fewer than 5 bytes, or whose length runs past the end of data, are ignored.
	/// </summary>
	public void ProcessNalUnit(byte[] data, int offset, int length, bool isLast, Guid sourceId, ref long timestamp)
	{
		if (data == null || length < 5 || data.Length - offset < length)
		{
			return;
		}
		this.headerOffset = 0;
		this.insertStartCode = false;
		int nalType = this.GetNalType(data, offset + 4);
		if (nalType == 7 || nalType == 8)
		{
			bool changed = false;
			if (nalType == 7)
			{
				// A stored null counts as length 0. A unit equal to the cached one sets no change
				// flag, so a repeated SPS does not cause a rebuild.
				if (!ByteSearch.RangeEquals(this.sps, 0, (this.sps == null) ? 0 : this.sps.Length, data, offset, length))
				{
					this.sps = new byte[length];
					Array.Copy(data, offset, this.sps, 0, length);
					changed = true;
				}
			}
			else if (!ByteSearch.RangeEquals(this.pps, 0, (this.pps == null) ? 0 : this.pps.Length, data, offset, length))
			{
				this.pps = new byte[length];
				Array.Copy(data, offset, this.pps, 0, length);
				changed = true;
			}
			// SpecInitData is rebuilt only after both parameter sets have arrived and one of them
			// changed.
			if (changed && this.sps != null && this.pps != null && this.sps.Length != 0 && this.pps.Length != 0)
			{
				if (this.SpecInitData == null)
				{
					this.UpdateSpecInitData();
					return;
				}
				this.UpdateSpecInitData();
			}
			return;
		}
		// Before parameter sets are parsed, only STAP-A and STAP-B pass, since their inner units
		// may carry SPS or PPS.
		if (!this.CurrentState.IsInitialized() && nalType != 24 && nalType != 25)
		{
			return;
		}
		if (nalType == 5 || nalType == 1)
		{
			// Whole units keep their own start code, so the segment starts at offset with
			// headerOffset 0.
			this.CurrentState.ParseSliceHeader(data, offset + 4, ref this.frameBuffer.NalSliceType, ref this.frameNum);
			this.headerOffset = 0;
		}
		else
		{
			if (nalType == 6)
			{
				return;
			}
			if (nalType == 0 || (nalType >= 2 && nalType <= 4) || (nalType >= 9 && nalType <= 23))
			{
				Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
				return;
			}
			if (nalType == 28)
			{
				if (data.Length - offset < 6)
				{
					return;
				}
				// A start fragment gets a rebuilt NAL header in place of the FU header, written
				// into the caller's array: indicator 0x7C with FU header 0x85 gives (0x7C & 0xE0)
				// + 0x05 = 0x65.
				if ((data[offset + 5] & 128) == 128)
				{
					this.CurrentState.ParseSliceHeader(data, offset + 5, ref this.frameBuffer.NalSliceType, ref this.frameNum);
					this.headerOffset = 5;
					data[offset + 5] = (byte)((int)(data[offset + 4] & 224) + (int)(data[offset + 5] & 31));
					this.insertStartCode = true;
				}
				else if ((data[offset + 5] & 64) == 64)
				{
					// Middle and end fragments skip the four-byte prefix, the FU indicator and the
					// FU header.
					this.headerOffset = 6;
				}
				else
				{
					this.headerOffset = 6;
				}
			}
			else if (nalType == 24)
			{
				int i = offset + 5;
				while (i < offset + length)
				{
					if (offset + length - i < 2)
					{
						break;
					}
					// Each inner unit has a big-endian 16-bit size in front, e.g. 0x01 0x0A gives
					// 266.
					ushort unitSize = (ushort)((int)data[i + 1] | (int)data[i] << 8);
					i += 2;
					if (unitSize > offset + length - i)
					{
						break;
					}
					// Each inner unit is wrapped in 00 00 00 01 so the recursive call finds its
					// header at index 4.
					byte[] unit = new byte[(int)(unitSize + 4)];
					unit[3] = 1;
					Buffer.BlockCopy(data, i, unit, 4, (int)unitSize);
					// Only the inner unit that reaches the end of the packet passes isLast on.
					this.ProcessNalUnit(unit, 0, unit.Length, isLast && i + unitSize >= offset + length, sourceId, ref timestamp);
					i += (int)unitSize;
				}
				return;
			}
			else if (nalType == 29)
			{
				// FU-B has a two-byte decoding order number after the FU header, so the header is
				// rebuilt at offset+7 and later fragments skip 8 bytes.
				if (data.Length - offset < 8)
				{
					return;
				}
				if ((data[offset + 5] & 128) == 128)
				{
					this.CurrentState.ParseSliceHeader(data, offset + 7, ref this.frameBuffer.NalSliceType, ref this.frameNum);
					data[offset + 7] = (byte)((int)(data[offset + 4] & 224) + (int)(data[offset + 5] & 31));
					this.insertStartCode = true;
					this.headerOffset = 7;
				}
				else if ((data[offset + 5] & 64) == 64)
				{
					this.headerOffset = 8;
				}
				else
				{
					this.headerOffset = 8;
				}
			}
			else if (nalType == 25)
			{
				// The STAP-B header is followed by a two-byte decoding order number, so the size
				// fields begin at offset+7.
				int j = offset + 7;
				while (j < offset + length)
				{
					if (offset + length - j < 2)
					{
						break;
					}
					ushort unitSize = (ushort)((int)data[j + 1] | (int)data[j] << 8);
					j += 2;
					if (unitSize > offset + length - j)
					{
						break;
					}
					byte[] unit = new byte[(int)(unitSize + 4)];
					unit[3] = 1;
					Buffer.BlockCopy(data, j, unit, 4, (int)unitSize);
					this.ProcessNalUnit(unit, 0, unit.Length, isLast && j + unitSize >= offset + length, sourceId, ref timestamp);
					j += (int)unitSize;
				}
				return;
			}
		}
		// Set only for a first FU fragment, whose segment starts at the rebuilt header, not at a
		// start code.
		if (this.insertStartCode)
		{
			this.frameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[]
			{
				0,
				0,
				0,
				1
			}, 0, 4));
		}
		this.frameBuffer.Segments.Add(new ByteSearch.ByteSegment(data, offset + this.headerOffset, length - this.headerOffset));
		this.lastFrameNum = this.frameNum;
		if (isLast)
		{
			try
			{
				// The finally block empties the segments even when EmitFrame throws, so the next
				// frame does not carry over old slices.
				this.EmitFrame(this.frameBuffer, sourceId, ref timestamp);
			}
			finally
			{
				this.frameBuffer.Segments.Clear();
			}
		}
	}
	/// <summary>
	/// Emits slices that were gathered without an isLast unit; nothing happens while the buffer is
	/// empty or parameter sets are missing.
	/// </summary>
	public void FlushFrame(Guid sourceId, ref long timestamp)
	{
		if (this.frameBuffer.Segments.Count < 1 || this.frameBuffer.SpecInitData == null)
		{
			return;
		}
		this.EmitFrame(this.frameBuffer, sourceId, ref timestamp);
		this.frameBuffer.Segments.Clear();
	}
	protected Gardalor.Frames.Video.RawH264IFrame InitIFrame(Gardalor.Frames.Video.RawH264IFrame frame)
	{
		this.GovCounter = 0L;
		frame.SpecInitData = this.SpecInitData;
		return frame;
	}
	protected Gardalor.Frames.Video.RawH264PFrame CheckGovLimit(Gardalor.Frames.Video.RawH264PFrame frame)
	{
		this.GovCounter += 1L;
		if (this.GovCounter > (long)((ulong)CameraSettings.MaxGovSize))
		{
			throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
		}
		return frame;
	}
	public class FrameBuffer
	{
		public byte[] SpecInitData;
		public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();
		/// <summary>
		/// -1 means no slice header has been parsed yet, and EmitFrame refuses to emit in that
		/// state.
		/// </summary>
		public int NalSliceType = -1;
		public FrameBuffer()
		{
		}
		public FrameBuffer(byte[] specInitData)
		{
			this.SpecInitData = specInitData;
		}
	}
}
