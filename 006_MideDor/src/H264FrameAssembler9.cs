using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Frames;
using Basic;
using System.Runtime.InteropServices;
using Gardalor.Metadata;
using Gardalor;
using Gardalor.Frames.Video;

using Basic.Parsing;
using Basic.Parsing.ContentLevel;
using Basic.Parsing.ContentLevel.H264;


public class H264FrameAssembler9 {

	private const int NalSliceNonIdr = 1;
	private const int NalSliceIdr = 5;
	private const int NalSei = 6;
	private const int NalSps = 7;
	private const int NalPps = 8;
	private const int NalStapA = 24;
	private const int NalStapB = 25;
	private const int NalFuA = 28;
	private const int NalFuB = 29;

	protected IBytesMemoryManager MemoryManager;

	/// <summary>
	/// Invoked from BuildFrame with every frame produced; the call is not guarded, so a handler
	/// must be attached before any frame can complete.
	/// </summary>
	public delegate void FrameReadyHandler(RawH264Frame _frame);
	public FrameReadyHandler FrameReady;

	protected byte[] SpecInitData;

	private byte[] SPS = null;
	private byte[] PPS = null;

	protected Gardalor.Frames.RawFrame[] FrameSlots;

	protected SliceHeaderParser PictureState = new SliceHeaderParser();
	protected SliceHeaderParser Codec2NalParser = new SliceHeaderParser();


	protected long TimeMarkerA;
	// ReSharper disable once InconsistentNaming
	protected long _PFrameCount;
	// ReSharper disable once InconsistentNaming
	protected long _BFrameCount;
	protected long GopFrameCount;

	private int sliceExtra;
	private int lastSliceExtra;

	/// <summary>
	/// Holds the frame being gathered. NalSliceType stays -1 until a slice header has been parsed,
	/// and BuildFrame refuses to emit a frame while it is -1.
	/// </summary>
	public class FrameBuffersH264Struct
	{
		public byte[] SpecInitData;
		public List<ByteSearch.ByteSegment> NalUnits = new List<ByteSearch.ByteSegment>();
		public int NalSliceType = -1;

		public FrameBuffersH264Struct()
		{
		}

		public FrameBuffersH264Struct(byte[] specInitData)
		{
			SpecInitData = specInitData;
		}
	}

	private FrameBuffersH264Struct FrameBuffer = new FrameBuffersH264Struct();

	public H264FrameAssembler9() 
	{
		MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(1L*1024*1024*16, 1024*512);
		FrameSlots = new Gardalor.Frames.RawFrame[512];
	}

	/// <summary>
	/// Each returned unit is the input from one three-byte start code up to the next, with an extra
	/// leading 0x00 so its prefix is four bytes, the layout ProcessNalUnit expects when it reads
	/// the NAL header at offset 4. For example, with start codes at 0 and 5 in 10 bytes, the two
	/// results are 00 plus bytes 0..4 and 00 plus bytes 5..9.
	/// </summary>
	public static List<byte[]> SplitNalUnits(byte[] Data)
	{
		var startCode = new byte[] { 0x00, 0x00, 0x01 };
		List<byte[]> res = new List<byte[]>(4);

		if (Data == null || startCode == null || Data.Length < 1 || startCode.Length < 1)
		{
			return res;
		}

		int startIdx = ByteSearch.IndexOf2(Data, startCode, 0, Data.Length);

		while (startIdx >= 0)
		{
			if (startIdx + startCode.Length > Data.Length)
			{
				break;
			}

			int startIdxNext = ByteSearch.IndexOf2(Data, startCode, startIdx + startCode.Length, Data.Length - startIdx - startCode.Length);

			if (startIdxNext > 0)
			{
				var nalUnit = new byte[startIdxNext - startIdx + 1];
				nalUnit[0] = 0x00;
				Buffer.BlockCopy(Data, startIdx, nalUnit, 1, nalUnit.Length - 1);
				res.Add(nalUnit);
			}
			else
			{
				var nalUnit = new byte[Data.Length - startIdx + 1];
				nalUnit[0] = 0x00;
				Buffer.BlockCopy(Data, startIdx, nalUnit, 1, nalUnit.Length - 1);
				res.Add(nalUnit);
			}

			startIdx = startIdxNext;
		}

		return res;
	}

	protected bool AwaitingKeyFrame = true;

	public void Reset()
	{
		AwaitingKeyFrame = true;

		SPS = null;
		PPS = null;

		SpecInitData = null;
		FrameBuffer = new FrameBuffersH264Struct();

		PictureState = new SliceHeaderParser();
	}

	/// <summary> Выделяет тип NAL юнита.</summary>
	protected int GetNalType(byte[] data, int currentOffset) // 0x00 0x00 0x00 0x01 | 0x00 0x00 0x01 | NalType //I.2.2
	{
		// The NAL unit type is the low five bits of the header byte, so for example 0x65 & 0x1F
		// gives 5, an IDR slice.
		return (data[currentOffset] & 0x1F);
	}

	private void AssembleInitData()
	{
		// SPS and PPS were copied with their start-code prefixes, so the result is two complete
		// NAL units in a row, SPS first.
		byte[] initData = new byte[SPS.Length + PPS.Length];
		Buffer.BlockCopy(SPS, 0, initData, 0, SPS.Length);
		Buffer.BlockCopy(PPS, 0, initData, SPS.Length, PPS.Length);

		// The pair is adopted only when the parser returns 0; otherwise SpecInitData keeps its
		// earlier value, or stays null and no frame can be built.
		if (Codec2NalParser.ParseInitData(initData) == 0)
		{
			SpecInitData = initData;

			FrameBuffer.SpecInitData = SpecInitData;
			PictureState.ParseInitData(SpecInitData);
		}
	}

	protected void BuildFrame(FrameBuffersH264Struct frameBuffer, Guid guid, ref long fakeFrameNumber)
	{
		if (frameBuffer.NalSliceType == -1)
		{
			Logger.Log("frameBuffer.NALsliceType == -1");
			return;
		}
		if (frameBuffer.SpecInitData == null)
		{
			Logger.Log("frameBuffer.SpecInitData == null");
			return;
		}

		var frameType = SliceHeaderParser.ToFrameType(frameBuffer.NalSliceType);

		int length = 0;

		if (frameType == H264_FrameTypes.I)
		{
			length = frameBuffer.SpecInitData.Length;
		}

		foreach (var chunk in frameBuffer.NalUnits)
		{
			length += chunk.Length;
		}

		byte[] buff = null;
		buff = new byte[length];

		int index = 0;

		// сначала SPS + PPS
		if (frameType == H264_FrameTypes.I)
		{
			Buffer.BlockCopy(frameBuffer.SpecInitData, 0, buff, index, frameBuffer.SpecInitData.Length);
			index += frameBuffer.SpecInitData.Length;
		}

		// основные данные
		foreach (var chunk in frameBuffer.NalUnits)
		{
			Buffer.BlockCopy(chunk.Memory, chunk.Index, buff, index, chunk.Length);
			index += chunk.Length;
		}

		Gardalor.Frames.Video.RawH264Frame res = null;

		switch (frameType)
		{
			case H264_FrameTypes.P:
				if (!AwaitingKeyFrame)
				{
					var rawH264PFrame = new Gardalor.Frames.Video.RawH264PFrame(
						MemoryManager.CreateReferencedBytesFrom(buff));
					res = TrackGopSize(rawH264PFrame);
				}
				break;
			case H264_FrameTypes.I:
				var rawh264IFrame = new Gardalor.Frames.Video.RawH264IFrame(
					MemoryManager.CreateReferencedBytesFrom(buff));
				res = addIFrame(rawh264IFrame);

				AwaitingKeyFrame = false;
				break;
			// B frames and unknown types throw; ProcessNalUnit still clears the buffer in its
			// finally block.
			case H264_FrameTypes.B:
				throw new Exception("Неверный тип КАДРА : тип кадра = B");
			default:
				throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
		}

		if (res != null)
		{
				// Raise new frame event
				FrameReady(res);
		}
	}

	/// <summary> Разбор. </summary>
	/// <param name="data">Фрагмент потока.</param>
	/// <param name="startIndex">Начало данных для разбора.</param>
	/// <param name="segmentLenght">Длина данных разбора.</param>
	/// <param name="nalChanged">Признак конца NAL.</param>
	/// <param name="guid">Id фрагмента потока.</param>
	public void ProcessNalUnit(byte[] data, int startIndex, int segmentLenght, bool nalChanged, Guid guid, ref long fakeFrameNumber)
	{
		// At least five bytes are needed: a four-byte start-code prefix plus the NAL header byte
		// read at startIndex + 4.
		if (data == null || segmentLenght < 5 || (data.Length - startIndex < segmentLenght))
			return;

		// 0x00 0x00 0x00 0x01 | 0x00 0x00 0x01 | NalType //I.2.2

		int skipBytes = 0;

		bool addSeparator = false;

		int nalType = GetNalType(data, startIndex + 4);

		if (nalType == NalSps || nalType == NalPps)
		{
		   bool specDataMoved = false;

		   // Спец данные.
		   if (nalType == NalSps)
		   {
		     // An SPS or PPS identical to the stored one changes nothing, so repeated parameter
		     // sets do not rebuild the init data.
		     if (!ByteSearch.RangeEquals(SPS, 0, SPS == null ? 0 : SPS.Length, data, startIndex, segmentLenght))
		     {
		       SPS = new byte[segmentLenght];
		       Array.Copy(data, startIndex, SPS, 0, segmentLenght);

		       specDataMoved = true;
		     }
		   }
		   else  // PPS
		   {
		     if (!ByteSearch.RangeEquals(PPS, 0, PPS == null ? 0 : PPS.Length, data, startIndex, segmentLenght))
		     {
		       PPS = new byte[segmentLenght];
		       Array.Copy(data, startIndex, PPS, 0, segmentLenght);

		       specDataMoved = true;
		     }
		   }

		   if (specDataMoved)
		   {
		     if (SPS != null && PPS != null && SPS.Length != 0 && PPS.Length != 0)
		     {
		       AssembleInitData();
		     }
		   }

		   return;
		}

		// Until AssembleInitData has configured PictureState, slices cannot be interpreted and are
		// ignored.
		if (!PictureState.IsReady())
		{
			return;
		}

		if (nalType == NalSliceIdr || nalType == NalSliceNonIdr)
		{
			// 0x00 0x00 0x00 0x01 | 0x00 0x00 0x01 | SliceHeader //I.2.3.1
			PictureState.ParseSliceHeader(data, startIndex + 4, ref FrameBuffer.NalSliceType, ref sliceExtra);
			skipBytes = 0;
		}
		else
		{
			// Прочие NAL юниты пропускаются.
			if (nalType == NalSei)
			{
				return;
			}

			// These NAL types, apart from SEI handled above, are dropped without being added to
			// the frame.
			if (nalType == 0 || (nalType >= 2 && nalType <= 4) || (nalType >= 9 && nalType <= 23))
			{
				return;
			}

			if (nalType == NalFuA)
			{
				if (data.Length - startIndex < 6)
					return;

				// The 0x80 bit of the FU header marks the first fragment. Its slice header is
				// parsed, and the original NAL header is rebuilt in place of the FU header byte;
				// this writes into the caller's buffer.
				if ((data[startIndex + 5] & 0x80) == 0x80)
				{
					PictureState.ParseSliceHeader(data, startIndex + 5, ref FrameBuffer.NalSliceType, ref sliceExtra);
					skipBytes = 5;

					// The forbidden and NRI bits (0xE0) come from the FU indicator and the type
					// bits (0x1F) from the FU header. With skipBytes = 5, the stored segment
					// starts at this rebuilt byte, after a fresh four-byte separator.
					data[startIndex + 5] = (byte)((data[startIndex + 4] & 0xE0) + (data[startIndex + 5] & 0x1F));

					addSeparator = true;
				}
				else if ((data[startIndex + 5] & 0x40) == 0x40)
				{
					// Middle and last fragments skip prefix, FU indicator and FU header, so their
					// payload joins the previous fragment directly.
					skipBytes = 6;
				}
				else
				{
					skipBytes = 6;
				}
			}
			else if (nalType == NalStapA)
			{
				// Aggregated units follow the STAP-A header, each preceded by a two-byte
				// big-endian size.
				int index = startIndex + 5;
				while (index + 1 < startIndex + segmentLenght)
				{
					ushort nalUnitSize = (ushort)(data[index + 1] | (data[index] << 8));

					index += 2;

					// A size larger than the bytes left stops the loop, so a truncated packet
					// gives only its complete units.
					if (nalUnitSize > startIndex + segmentLenght - index)
						break;

					// Bytes 0 to 2 stay zero from allocation, so each unit gets the four-byte
					// prefix expected by the recursive call.
					byte[] nalUnitData = new byte[nalUnitSize + 4];

					nalUnitData[3] = 0x01;
					Buffer.BlockCopy(data, index, nalUnitData, 4, nalUnitSize);

					// Only the last unit inherits nalChanged. With the segment ending at 100 and
					// index 60, a size of 39 gives 60 + 39 + 2 = 101 > 100, so it is last; a size
					// of 38 leaves two bytes, room for another size field.
					ProcessNalUnit(nalUnitData, 0, nalUnitData.Length, nalChanged && index + nalUnitSize + 2 > startIndex + segmentLenght, guid, ref fakeFrameNumber);

					index += nalUnitSize;
				}

				return;
			}
			else if (nalType == NalFuB)
			{
				// FU-B carries a two-byte decoding order number after the FU header, so every
				// offset is two bytes further than for FU-A.
				if (data.Length - startIndex < 8)
					return;

				if ((data[startIndex + 5] & 0x80) == 0x80)
				{
					PictureState.ParseSliceHeader(data, startIndex + 7, ref FrameBuffer.NalSliceType, ref sliceExtra);

					// For FU-B the rebuilt header is written two bytes further on, over the last
					// byte of the two-byte decoding order number, which is why seven bytes are
					// skipped here rather than five.
					data[startIndex + 7] = (byte)((data[startIndex + 4] & 0xE0) + (data[startIndex + 5] & 0x1F));

					addSeparator = true;
					skipBytes = 7;
				}
				else if ((data[startIndex + 5] & 0x40) == 0x40)
				{
					skipBytes = 8;
				}
				else
				{
					skipBytes = 8;
				}
			}
			else if (nalType == NalStapB)
			{
				// STAP-B units start two bytes later than STAP-A because of the decoding order
				// number after the header.
				int index = startIndex + 7;
				while (index + 1 < startIndex + segmentLenght)
				{
					ushort nalUnitSize = (ushort)(data[index + 1] | (data[index] << 8));

					index += 2;

					if (nalUnitSize > startIndex + segmentLenght - index)
						break;

					byte[] nalUnitData = new byte[nalUnitSize + 4];

					nalUnitData[3] = 0x01;
					Buffer.BlockCopy(data, index, nalUnitData, 4, nalUnitSize);

					ProcessNalUnit(nalUnitData, 0, nalUnitData.Length, nalChanged && index + nalUnitSize + 2 > startIndex + segmentLenght, guid, ref fakeFrameNumber);

					index += nalUnitSize;
				}
				return;
			}
		}

		// A rebuilt fragment header has no start code before it, so a four-byte one is added as
		// its own segment.
		if (addSeparator)
		{
			FrameBuffer.NalUnits.Add(new ByteSearch.ByteSegment(new byte[] { 0x00, 0x00, 0x00, 0x01 }, 0, 4));
		}

		FrameBuffer.NalUnits.Add(new ByteSearch.ByteSegment(data, startIndex + skipBytes, segmentLenght - skipBytes));

		lastSliceExtra = sliceExtra;
		// The caller signals the end of a NAL; only then is the gathered frame built and emitted.
		if (nalChanged) // закончился NAL
		{
			// The finally block empties the buffer even when BuildFrame throws, for example on a B
			// frame or an oversized GOP, so the next frame starts clean.
			try
			{
				BuildFrame(FrameBuffer, guid, ref fakeFrameNumber);
			}
			finally
			{
				FrameBuffer.NalUnits.Clear();
			}
		}
	}


	public void FlushFrame(Guid guid, ref long fakeFrameNumber)
	{
		// Builds whatever is still buffered, such as at the end of a stream; without init data
		// nothing can be emitted.
		if (FrameBuffer.NalUnits.Count < 1)
			return;
		if (FrameBuffer.SpecInitData == null)
			return;

		BuildFrame(FrameBuffer, guid, ref fakeFrameNumber);
		FrameBuffer.NalUnits.Clear();
	}

	/// <summary>
	/// Starting a new GOP resets the P frame count, and the current SPS and PPS are attached to the
	/// frame.
	/// </summary>
	protected RawH264IFrame addIFrame(RawH264IFrame frame)
	{
		GopFrameCount = 0;

		frame.SpecInitData = SpecInitData;

		return frame;
	}

	protected RawH264PFrame TrackGopSize(RawH264PFrame frame)
	{
		if (++GopFrameCount > CameraSettings.MaxGovSize)
		{
			throw new System.ApplicationException($"Слишком большой размер GOV (более {CameraSettings.MaxGovSize}), уменьшите размер GOV в настройке камеры.");
		}

		return frame;
	}
}
