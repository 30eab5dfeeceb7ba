using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Modules;

using Basic.Parsing.ContentLevel.H264;


public class H264Depacketizer {

	#region fields

	public delegate void FrameHandler(RawH264Frame _frame);
	public FrameHandler FrameReceived;

	protected IBytesMemoryManager MemoryManager;

	protected Boolean WaitingForKeyFrame = true;

	protected SliceHeaderParser SliceParser = new SliceHeaderParser();
	/// <summary>
	/// Used only to check a new SPS+PPS pair before it replaces SpecInitData; SliceParser parses
	/// slice headers.
	/// </summary>
	protected SliceHeaderParser ParameterSetParser = new SliceHeaderParser();

	/// <summary>
	/// SPS bytes followed by PPS bytes, each still carrying the 4-byte prefix it arrived with.
	/// </summary>
	protected Byte[] SpecInitData;
	protected RawFrame[] FrameSlots;
	protected long FrameCounter;
	protected long FirstTimestamp;
	protected long LastTimestamp;
	protected long GopCounter;

	private FrameBuffer currentFrame = new FrameBuffer();

	#endregion

	#region fields (BgetNALU_TypesAndHeaders)

	private Int32 lastSliceType = 0;
	private Int32 sliceType = 0;
	private Byte[] sps = null; // SPS
	private Byte[] pps = null; // PPS
	/// <summary>
	/// Bytes cut from the front of the current NAL before it is appended as a segment.
	/// </summary>
	private Int32 headerSkip = 0;
	/// <summary>
	/// When true, a separate 00 00 00 01 segment is added before the NAL data.
	/// </summary>
	private Boolean insertStartCode = false;
	private Int32 nalSliceType; // code for slice header, NALslicetype

	#endregion


	#region .ctor


	public H264Depacketizer() {

		MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216L, 524288);
		FrameSlots = new RawFrame[512];

	}

	#endregion


	#region open/close
	public void Reset() {
		
		WaitingForKeyFrame = true;

		sps = null;
		pps = null;
		SpecInitData = null;

		SliceParser = new SliceHeaderParser();
		currentFrame = new FrameBuffer();
	}
	#endregion


	#region Process



	#region BgetNALU_TypesAndHeaders



	/// <summary>
	/// The low 5 bits of the NAL header byte are nal_unit_type, e.g. 0x65 &amp; 0x1F = 5 (IDR
	/// slice), 0x67 gives 7 (SPS).
	/// </summary>
	protected Int32 GetNalUnitType(Byte[] b, Int32 c) { return (b[c + 0] & 0x1F); }


	/// <summary>
	/// Requires both sps and pps to be set. If ParseParameterSets does not return 0, the earlier
	/// SpecInitData stays in effect.
	/// </summary>
	private void UpdateSpecInitData() {
		Byte[] specData = new Byte[sps.Length + pps.Length];
		Buffer.BlockCopy(sps, 0, specData, 0, sps.Length);
		Buffer.BlockCopy(pps, 0, specData, sps.Length, pps.Length);

		if (ParameterSetParser.ParseParameterSets(specData) == 0) {
			SpecInitData = specData;
			// The frame under assembly picks up the new sets at once, so EmitFrame uses them.
			currentFrame.SpecInitData = SpecInitData;
			SliceParser.ParseParameterSets(SpecInitData);
		}
	}


	protected void EmitFrame(
		H264Depacketizer.FrameBuffer frameBuffer,
		Guid frameId,
		ref long timestamp) {

		// -1 means no slice header has been parsed into this buffer, so there is no frame type to
		// emit.
		if (frameBuffer.NalSliceType == -1) {
			Logger.Warning("frameBuffer.NALsliceType == -1");
			return;
		}

		if (frameBuffer.SpecInitData == null) {
			Logger.Warning("frameBuffer.SpecInitData == null");
			return;
		}


		H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(frameBuffer.NalSliceType);
		
		int nFrameSize = 0;
		
		if (frameType == H264_FrameTypes.I) nFrameSize += frameBuffer.SpecInitData.Length;
		foreach (ByteArrayHelper.NalSegment buffPart in frameBuffer.Segments) {
			nFrameSize += buffPart.Length;
		}

		byte[] Frame = null;
		Frame = new byte[nFrameSize];

		Int32 offsetInFrame = 0;
		if (frameType == H264_FrameTypes.I) {

			Buffer.BlockCopy(frameBuffer.SpecInitData, 0, Frame, offsetInFrame, frameBuffer.SpecInitData.Length);
			offsetInFrame += frameBuffer.SpecInitData.Length;
		}
		foreach (ByteArrayHelper.NalSegment buffPart in frameBuffer.Segments) {
			Buffer.BlockCopy(buffPart.Data, buffPart.Offset, Frame, offsetInFrame, buffPart.Length);
			offsetInFrame += buffPart.Length;
		}

		RawH264Frame rawFrame = null;

		switch (frameType) {
			case H264_FrameTypes.P:
				// The P frame counts toward the GOV limit only after a key frame has been seen.
				if (!WaitingForKeyFrame) {
					RawH264PFrame rawPFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(Frame));
					rawFrame = CheckGovLength(rawPFrame);
				}
				break;

			case H264_FrameTypes.I:
				RawH264IFrame rawIFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(Frame));
				rawFrame = AttachParameterSets(rawIFrame);
				WaitingForKeyFrame = false;
				break;

			case H264_FrameTypes.B:
				// These exceptions propagate out of ParseNalUnit or FlushFrame to their caller.
				throw new Exception("Неверный тип КАДРА : тип кадра = B");

			default:
				throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
		}

		if (rawFrame != null) {
			FrameReceived(rawFrame);
		}

	}

	/// <summary>
	/// nSize includes the 4-byte prefix; the NAL header is at offset + 4. Null data, fewer than 5
	/// bytes, or a range past the array end are ignored.
	/// </summary>
	public void ParseNalUnit(
		byte[] FrameData, int offset, int nSize,
		bool lastNalu, Guid frameId,
		ref long timestamp) {

		if (FrameData == null || nSize < 5 || FrameData.Length - offset < nSize) return;

		headerSkip = 0;
		insertStartCode = false;
		int nalType = GetNalUnitType(FrameData, offset + 4);

		if (nalType == 7 || nalType == 8) { // SPS or PPS. Store and do not put to nalu buffer
			Boolean isSPSorPPS = false;
			if (nalType == 7) { // SPS (Sequence Parameter Set)
				// A repeated identical SPS or PPS leaves isSPSorPPS false, so the parameter sets
				// are not parsed again.
				if (!ByteArrayHelper.RegionEquals(sps, 0, sps == null ? 0 : sps.Length, FrameData, offset, nSize)) {
					sps = new byte[nSize];
					Array.Copy(FrameData, offset, sps, 0, nSize);
					isSPSorPPS = true;
				}

			} else {
				if (!ByteArrayHelper.RegionEquals(pps, 0, pps == null ? 0 : pps.Length, FrameData, offset, nSize)) {
					// PPS (Picture Parameter Set)
					pps = new byte[nSize];
					Array.Copy(FrameData, offset, pps, 0, nSize);
					isSPSorPPS = true;
				}

			}
			if (isSPSorPPS && sps != null && pps != null && sps.Length != 0 && pps.Length != 0) {
				if (SpecInitData == null) { // SpecBytes
					UpdateSpecInitData();
				} else {
					UpdateSpecInitData();
				}
			}
			return;
		}

		// Slices arriving before any parameter sets were accepted are dropped.
		if (SliceParser.IsReady() == false) return;

		Int32 sFieldPicFlag = 1;

		// Whole NAL units of types 1 and 5 keep their prefix and are appended with headerSkip 0.
		if (nalType == 5 || nalType == 1) { // 1 == Coded slice of a non-IDR picture | 5 == Coded slice of an IDR picture
			sFieldPicFlag = SliceParser.ParseSliceHeader(
					FrameData,
					offset + 4,
					ref currentFrame.NalSliceType,
					ref nalSliceType
				);
			headerSkip = 0;
		} else if (nalType == 6) { // 6 == Supplemental enhancement information (SEI)
			return;
		} else if (nalType == 2 ||
			nalType == 0 ||
			nalType == 3 ||
			nalType == 4 ||
			(nalType >= 9 && nalType <= 23)) {

			Logger.Warning("H.264 Предупреждение: пришел NalUnit с типом = " + nalType + "\nРазмер: " + nSize.ToString());
			return;

		} else if (nalType == 28) { // 28 == Coded slice extension
			if (FrameData.Length - offset < 6) {
				return;
			}
			if ((FrameData[offset + 5] & 0x80) == 0x80) {
				sFieldPicFlag = SliceParser.ParseSliceHeader(
						FrameData,
						offset + 5,
						ref currentFrame.NalSliceType,
						ref nalSliceType
					);
				headerSkip = 5;
				// Rebuilds the original NAL header from the indicator's F/NRI bits and the
				// header's type, e.g. 0x7C and 0x85 give 0x60 + 0x05 = 0x65.
				FrameData[offset + 5] = (byte)((FrameData[offset + 4] & 0xE0) + (FrameData[offset + 5] & 0x1F));
				insertStartCode = true;
			} else if ((FrameData[offset + 5] & 0x40) == 0x40) {
				// Middle and end fragments drop prefix, indicator and FU header, leaving only
				// payload to follow the start fragment.
				headerSkip = 6;
			} else {
				headerSkip = 6;
			}
		} else if (nalType == 24) { // 24 == Aggregation packet (STAP-A Single-time aggregation packet)
			// STAP-A payload starts after the prefix and one header byte; each unit has a 16-bit
			// big-endian size, e.g. 00 0A gives 10 bytes copied into a 14-byte array behind 00 00
			// 00 01 and parsed recursively.
			for (int off = offset + 5; off < offset + nSize;) {
				if (offset + nSize - off < 2) { break; }
				UInt16 blocklen = Convert.ToUInt16((FrameData[off + 1] | (FrameData[off] << 8))); off += 2;
				// A size running past the packet end stops the loop; units already parsed stay.
				if (blocklen > offset + nSize - off) { break; }
				Byte[] STAP_A = new byte[blocklen + 4]; STAP_A[3] = 1;
				Buffer.BlockCopy(FrameData, off, STAP_A, 4, (Int32)blocklen);
				ParseNalUnit(
						STAP_A, 0, STAP_A.Length, lastNalu,
						frameId,
						ref timestamp
					);
				off += blocklen;
			}
			return;
		} else if (nalType == 29) { // 29 == Coded slice extension
			if (FrameData.Length - offset < 8) {
				return;
			}
			if ((FrameData[offset + 5] & 0x80) == 0x80) {
				// The rebuilt header overwrites the second DON byte so the NAL starts at offset +
				// 7.
				FrameData[offset + 7] = (byte)((FrameData[offset + 4] & 0xE0) + (FrameData[offset + 5] & 0x1F));
				sFieldPicFlag = SliceParser.ParseSliceHeader(FrameData, offset + 7, ref currentFrame.NalSliceType, ref nalSliceType);
				insertStartCode = true;
				headerSkip = 7;
			} else if ((FrameData[offset + 5] & 0x40) == 0x40) {
				headerSkip = 8;
			} else {
				headerSkip = 8;
			}
		} else if (nalType == 25) { // 25 == Aggregation packet (STAP-B Single-time aggregation packet)
			// Units start at offset + 7, past the prefix, STAP-B header and 2-byte DON.
			for (int off = offset + 7; off < offset + nSize;) {
				if (offset + nSize - off < 2) { break; }
				UInt16 blocklen = Convert.ToUInt16((FrameData[off + 1] | (FrameData[off] << 8))); off += 2;
				if (blocklen > offset + nSize - off) { break; }
				Byte[] STAP_B = new byte[blocklen + 4]; STAP_B[3] = 1;
				Buffer.BlockCopy(FrameData, off, STAP_B, 4, (Int32)blocklen);
				ParseNalUnit(STAP_B, 0, STAP_B.Length, lastNalu, frameId, ref timestamp);
				off += blocklen;
			}
			return;
		} else {
			// Неизвестный тип...
		}

		// A start fragment has its prefix cut off with the other skipped bytes, so a start code is
		// added as its own segment.
		if (insertStartCode) {
			currentFrame.Segments.Add(new ByteArrayHelper.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
		}
		currentFrame.Segments.Add(new ByteArrayHelper.NalSegment(FrameData, offset + headerSkip, nSize - headerSkip));
		lastSliceType = nalSliceType; // code for slice header, NALslicetype

		// lastNalu closes the access unit; segments are cleared after emission, but NalSliceType
		// keeps its last value.
		if (lastNalu) {
			EmitFrame(currentFrame, frameId, ref timestamp);
			currentFrame.Segments.Clear();
		}
	}

	/// <summary>
	/// Emits a pending frame when no NAL was flagged as last; does nothing if no segments are
	/// buffered or no parameter sets are known.
	/// </summary>
	public void FlushFrame(Guid frameId, ref long timestamp) {

		if (currentFrame.Segments.Count < 1) return;
		if (currentFrame.SpecInitData == null) return;

		EmitFrame(currentFrame, frameId, ref timestamp);
		currentFrame.Segments.Clear();
	}



	#endregion








	/// <summary>
	/// Записывает спецбайты в фрейм.
	/// </summary>
	protected RawH264IFrame AttachParameterSets(RawH264IFrame frame) {
		// ToRawFrame для I фреймов вызывается только один раз, поэтому смера можно обнулить
		GopCounter = 0;

		frame.SpecInitData = SpecInitData;

		return frame;
	}
	/// <summary>
	/// Проверяет количество P фреймов.
	/// </summary>
	protected RawH264PFrame CheckGovLength(RawH264PFrame frame) {
		// Проверка на размер GOV
		if (++GopCounter > CodecSettings.MaxGovLength) {
			// Thrown before FrameReceived, so the P frame that exceeds the limit is not delivered.
			throw new ApplicationException("Слишком большой размер GOV (более " + CodecSettings.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
		}

		return frame;
	}

	public class FrameBuffer {
		public Byte[] SpecInitData;
		public List<ByteArrayHelper.NalSegment> Segments = new List<ByteArrayHelper.NalSegment>();
		public Int32 NalSliceType = -1;

		public FrameBuffer() { }
		public FrameBuffer(Byte[] SpecInitData) {
			this.SpecInitData = SpecInitData;
		}
	}
	/// <summary>
	/// Splits an Annex B stream at each 00 00 01 and returns blocks with one extra leading zero,
	/// giving 4-byte start codes; e.g. 00 00 01 67 AA 00 00 01 68 BB yields 00 00 00 01 67 AA and
	/// 00 00 00 01 68 BB.
	/// </summary>
	public static List<Byte[]> SplitNalUnits(Byte[] b) {
		Byte[] silenceWord = new Byte[] { 0, 0, 1 };
		List<Byte[]> retval = new List<Byte[]>(4);

		if (b == null || silenceWord == null || b.Length < 1 || silenceWord.Length < 1) {
			return retval;
		}
		Int32 currentIndex = ByteArrayHelper.IndexOfSequence(b, silenceWord, 0, b.Length);
		while (currentIndex >= 0) {
			if (currentIndex + silenceWord.Length > b.Length) {
				break;
			}
			Int32 startIndex = ByteArrayHelper.IndexOfSequence(b, silenceWord, currentIndex + silenceWord.Length, b.Length - currentIndex - silenceWord.Length);
			// The search starts past currentIndex, so a found code is never at 0; a negative
			// result marks the last unit, which runs to the end of b.
			if (startIndex > 0) {
				Byte[] block = new Byte[startIndex - currentIndex + 1];
				block[0] = 0;
				Buffer.BlockCopy(b, currentIndex, block, 1, block.Length - 1);
				retval.Add(block);
			} else { // NALU is the last.
				Byte[] block = new Byte[b.Length - currentIndex + 1];
				block[0] = 0;
				Buffer.BlockCopy(b, currentIndex, block, 1, block.Length - 1);
				retval.Add(block);
			}
			currentIndex = startIndex;
		}
		return retval;
	}
	#endregion
}
