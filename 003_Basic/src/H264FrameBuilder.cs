using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.ContentLevel.H264;

public class H264FrameBuilder
{
	public H264FrameBuilder(IBytesMemoryManager BytesMemoryManager)
	{
		this._memoryManager = BytesMemoryManager;
	}

	/// <summary>
	/// The frame type comes from the slice type read from the first slice in the buffer. The method
	/// returns null when no SPS or PPS has been stored or no slice type was read.
	/// </summary>
	protected RawH264Frame BuildFrame()
	{
		if (this.ParameterSets == null)
		{
			LogFacade.LogDebugMessage("Невозможно сформировать кадр, отсутствует инициализирующая информация");
			return null;
		}
		if (this._sliceType == -1)
		{
			LogFacade.LogDebugMessage("Невозможно сформировать кадр, т.к. не определен тип слайса");
			return null;
		}
		H264_FrameTypes frameType = H264FrameBuilder.ToFrameType(this._sliceType);
		int frameLength = 0;
		if (frameType == H264_FrameTypes.I)
		{
			frameLength += this.ParameterSets.Length;
		}
		frameLength += this._frameBuffer.Length;
		IReferencedBytes referencedBytes = this._memoryManager.CreateReferencedBytes(frameLength);
		int writeOffset = referencedBytes.Offset;
		if (frameType == H264_FrameTypes.I)
		{
			Buffer.BlockCopy(this.ParameterSets, 0, referencedBytes.Buffer, writeOffset, this.ParameterSets.Length);
			writeOffset += this.ParameterSets.Length;
		}
		ByteDataChunk byteDataChunk = this._frameBuffer.GetChunk();
		Buffer.BlockCopy(byteDataChunk.Buffer, byteDataChunk.BeginOffset, referencedBytes.Buffer, writeOffset, byteDataChunk.Length);
		// The bytes are copied before the type is checked, so the P, B and Other branches that
		// drop the frame must dispose the block.
		switch (frameType)
		{
		case H264_FrameTypes.P:
			if (this._waitingForKeyFrame)
			{
				referencedBytes.Dispose();
				return null;
			}
			if (++this._framesSinceKeyFrame > VideoCodec2.DefaultCodecLatency)
			{
				throw new DataSizeOutOfRangeException("Слишком большой размер GOV (более " + VideoCodec2.DefaultCodecLatency + "), уменьшите размер GOV в настройке камеры.");
			}
			return new RawH264PFrame(referencedBytes);
		case H264_FrameTypes.B:
			if (this._waitingForKeyFrame)
			{
				referencedBytes.Dispose();
				return null;
			}
			if (++this._framesSinceKeyFrame > VideoCodec2.DefaultCodecLatency)
			{
				throw new DataSizeOutOfRangeException("Слишком большой размер GOV (более " + VideoCodec2.DefaultCodecLatency + "), уменьшите размер GOV в настройке камеры.");
			}
			return new RawH264BFrame(referencedBytes);
		case H264_FrameTypes.I:
			this._framesSinceKeyFrame = 0;
			this._waitingForKeyFrame = false;
			// The frame gets the ParameterSets array itself; RebuildParameterSets assigns a fresh
			// array, so a later SPS or PPS change leaves the array this frame got untouched.
			return new RawH264IFrame(referencedBytes, this.ParameterSets);
		default:
			LogFacade.LogDebugMessage(string.Format("Неверный тип кадра: {0}", (int)frameType));
			this._waitingForKeyFrame = true;
			referencedBytes.Dispose();
			return null;
		}
	}

	/// <summary>
	/// Reads the first two Exp-Golomb fields of a slice header, first_mb_in_slice and then
	/// slice_type, starting after the one-byte NAL header. A -1 from the reader marks a failure and
	/// leaves _sliceType at -1.
	/// </summary>
	protected bool TryReadSliceHeader(byte[] buffer, int offset, int count)
	{
		this._bitReader.Buffer = buffer;
		this._bitReader.Offset = offset + 1;
		this._bitReader.Count = count;
		this._bitReader.BitPosition = 0;
		this._sliceType = -1;
		if (this._bitReader.ReadUnsignedExpGolomb() == -1)
		{
			return false;
		}
		this._sliceType = this._bitReader.ReadUnsignedExpGolomb();
		return this._sliceType != -1;
	}

	/// <summary>
	/// Maps an H.264 slice_type value: 0 and 5 give P, 1 and 6 give B, 2 and 7 give I, and every
	/// other value gives Other.
	/// </summary>
	public static H264_FrameTypes ToFrameType(int nalType)
	{
		if (nalType == 0 || nalType == 5)
		{
			return H264_FrameTypes.P;
		}
		if (nalType == 1 || nalType == 6)
		{
			return H264_FrameTypes.B;
		}
		if (nalType == 2 || nalType == 7)
		{
			return H264_FrameTypes.I;
		}
		return H264_FrameTypes.Other;
	}

	protected virtual void OnSeiReceived(byte[] buffer, int offset, int count)
	{
	}

	/// <summary>
	/// Accepts 0 to 9, the full slice_type range; an override can narrow it so that slices of other
	/// types are dropped.
	/// </summary>
	protected virtual bool IsValidSliceType(int T_Restriction)
	{
		return T_Restriction > -1 && T_Restriction < 10;
	}

	protected virtual bool ShouldProcessNal(byte[] buffer, int offset, int count)
	{
		return true;
	}

	/// <summary>
	/// The combined parameter sets are rebuilt only when the bytes stored for this id are new or
	/// have changed.
	/// </summary>
	protected virtual void OnSpsReceived(byte[] buffer, int offset, int count, int SPS_ID)
	{
		if (H264FrameBuilder.UpdateParameterSet(buffer, offset, count, SPS_ID, this.SpsById))
		{
			this.RebuildParameterSets();
		}
	}

	protected virtual void OnPpsReceived(byte[] buffer, int offset, int count, int PPS_ID, int SPS_ID)
	{
		if (H264FrameBuilder.UpdateParameterSet(buffer, offset, count, PPS_ID, this.PpsById))
		{
			this.RebuildParameterSets();
		}
	}

	/// <summary>
	/// Joins every stored SPS and then every PPS, each behind a start code, in dictionary
	/// enumeration order. Example: one 10-byte SPS and one 4-byte PPS give 4*2 + 10 + 4 = 22 bytes.
	/// </summary>
	protected void RebuildParameterSets()
	{
		this.ParameterSets = new byte[H264FrameBuilder.StartCode.Length * (this.SpsById.Count + this.PpsById.Count) + this.SpsById.Values.Sum((byte[] x) => x.Length) + this.PpsById.Values.Sum((byte[] x) => x.Length)];
		int writeOffset = 0;
		foreach (KeyValuePair<int, byte[]> keyValuePair in this.SpsById.Concat(this.PpsById))
		{
			byte[] parameterSet = keyValuePair.Value;
			Buffer.BlockCopy(H264FrameBuilder.StartCode, 0, this.ParameterSets, writeOffset, H264FrameBuilder.StartCode.Length);
			writeOffset += H264FrameBuilder.StartCode.Length;
			Buffer.BlockCopy(parameterSet, 0, this.ParameterSets, writeOffset, parameterSet.Length);
			writeOffset += parameterSet.Length;
		}
	}

	/// <summary>
	/// Copies the unit when the id is new or its bytes differ from the stored copy, and reuses the
	/// old array when the length matches. It returns false for an identical repeat, so a resent set
	/// causes no rebuild.
	/// </summary>
	private static bool UpdateParameterSet(byte[] buffer, int offset, int count, int id, Dictionary<int, byte[]> nal_payloads)
	{
		byte[] storedNal;
		if (!nal_payloads.TryGetValue(id, out storedNal))
		{
			storedNal = new byte[count];
			Buffer.BlockCopy(buffer, offset, storedNal, 0, count);
			nal_payloads.Add(id, storedNal);
			return true;
		}
		if (!ByteSearch.RangeEquals(storedNal, 0, storedNal.Length, buffer, offset, count))
		{
			if (storedNal.Length != count)
			{
				storedNal = new byte[count];
			}
			Buffer.BlockCopy(buffer, offset, storedNal, 0, count);
			nal_payloads[id] = storedNal;
			return true;
		}
		return false;
	}

	private NALPacketizationMode GetPacketizationMode(byte[] buffer, int offset)
	{
		return (NALPacketizationMode)(buffer[offset] & 31);
	}

	/// <summary>
	/// Splits one RTP aggregation or fragmentation packet into chunks and writes them into the
	/// writer for its mode, which scans them for start codes and passes each unit on to
	/// ProcessSingleNal. A type outside the six handled modes goes straight to ProcessSingleNal.
	/// </summary>
	private void ProcessAggregatedNal(byte[] buffer, int offset, int count)
	{
		List<ByteDataChunk> chunks;
		NALPacketizationMode nalpacketizationMode = this.GetPacketizationMode(buffer, offset);
		if (nalpacketizationMode == NALPacketizationMode.STAP_A)
		{
			chunks = this._chunkSplitter.SplitLengthPrefixed(buffer, offset, count, 0);
		}
		else
		{
			if (nalpacketizationMode == NALPacketizationMode.STAP_B)
			{
				// The B forms and the MTAPs get a nonzero last argument, in line with the
				// decoding-order number or timestamp-offset field those packet types carry.
				chunks = this._chunkSplitter.SplitLengthPrefixed(buffer, offset, count, 2);
			}
			else if (nalpacketizationMode == NALPacketizationMode.FU_A)
			{
				chunks = this._chunkSplitter.SplitFragmentedNalUnit(buffer, offset, count, 0);
			}
			else if (nalpacketizationMode == NALPacketizationMode.FU_B)
			{
				chunks = this._chunkSplitter.SplitFragmentedNalUnit(buffer, offset, count, 2);
			}
			else if (nalpacketizationMode == NALPacketizationMode.MTAP16)
			{
				chunks = this._chunkSplitter.SplitLengthPrefixedWithSkip(buffer, offset, count, 2);
			}
			else
			{
				if (nalpacketizationMode != NALPacketizationMode.MTAP24)
				{
					this.ProcessSingleNal(buffer, offset, count);
					return;
				}
				chunks = this._chunkSplitter.SplitLengthPrefixedWithSkip(buffer, offset, count, 3);
			}
		}
		PatternSearchWriter writer = this.GetWriter(nalpacketizationMode);
		foreach (ByteDataChunk byteDataChunk in chunks)
		{
			writer.Write(byteDataChunk.Buffer, byteDataChunk.BeginOffset, byteDataChunk.Length);
		}
	}

	/// <summary>
	/// Types in the STAP_A to FU_B enum range go to ProcessAggregatedNal; any other unit is written
	/// into its mode's writer, which splits out any embedded start codes.
	/// </summary>
	public void ProcessNalUnit(byte[] buffer, int offset, int count)
	{
		NALPacketizationMode nalpacketizationMode = this.GetPacketizationMode(buffer, offset);
		if (nalpacketizationMode >= NALPacketizationMode.STAP_A && nalpacketizationMode <= NALPacketizationMode.FU_B)
		{
			this.ProcessAggregatedNal(buffer, offset, count);
			return;
		}
		PatternSearchWriter writer = this.GetWriter(nalpacketizationMode);
		writer.Write(buffer, offset, count);
	}

	/// <summary>
	/// Writers are created on first use, one per mode, each with its own AnnexBNalScanner, so
	/// scanner state is not shared across modes. The SingleNAL writer routes its pieces back
	/// through ProcessAggregatedNal, so packets found inside an Annex B stream are still unpacked.
	/// </summary>
	private PatternSearchWriter GetWriter(NALPacketizationMode npm)
	{
		PatternSearchWriter writer;
		if (!this._writers.TryGetValue(npm, out writer))
		{
			writer = new PatternSearchWriter((npm == NALPacketizationMode.SingleNAL) ? new Action<byte[], int, int>(this.ProcessAggregatedNal) : new Action<byte[], int, int>(this.ProcessSingleNal), new AnnexBNalScanner(), H264FrameBuilder.StartCode);
			this._writers.Add(npm, writer);
		}
		return writer;
	}

	public void ProcessSingleNal(byte[] buffer, int offset, int count)
	{
		// Drops empty units and any unit refused by ShouldProcessNal or NalFilter.
		if (count < 1 || !this.ShouldProcessNal(buffer, offset, count) || (this.NalFilter != null && !this.NalFilter(buffer, offset, count)))
		{
			return;
		}
		int nalType = buffer[offset] & 31;
		// nal_ref_idc is bits 5 and 6 of the header byte.
		int nalRefIdc = buffer[offset] >> 5 & 3;
		bool isSps = nalType == 7;
		bool isPps = nalType == 8;
		if (isSps || isPps)
		{
			this._bitReader.Buffer = buffer;
			this._bitReader.Count = count;
			this._bitReader.BitPosition = 0;
			if (isSps)
			{
				if (count < 5)
				{
					return;
				}
				// Skips the NAL header plus profile_idc, the constraint flags and level_idc, the
				// three fixed bytes before seq_parameter_set_id, which is why at least five bytes
				// are required.
				this._bitReader.Offset = offset + 4;
				int spsId = this._bitReader.ReadUnsignedExpGolomb();
				if (spsId == -1)
				{
					LogFacade.LogDebugMessage("Не удалось определить id SPS");
					return;
				}
				this.OnSpsReceived(buffer, offset, count, spsId);
				return;
			}
			else
			{
				if (count < 2)
				{
					return;
				}
				// After the header come pic_parameter_set_id and then seq_parameter_set_id.
				this._bitReader.Offset = offset + 1;
				int ppsId = this._bitReader.ReadUnsignedExpGolomb();
				if (ppsId == -1)
				{
					LogFacade.LogDebugMessage("Не удалось определить id PPS");
					return;
				}
				int referencedSpsId = this._bitReader.ReadUnsignedExpGolomb();
				this.OnPpsReceived(buffer, offset, count, ppsId, referencedSpsId);
				return;
			}
		}
		else
		{
			if (nalType == 6)
			{
				// SEI goes only to the hook and never into the frame.
				this.OnSeiReceived(buffer, offset, count);
				return;
			}
			bool isIdrSlice = nalType == 5;
			bool isNonIdrSlice = nalType == 1;
			if (isIdrSlice || isNonIdrSlice)
			{
				// Only the first slice of a frame sets the type. A slice whose type
				// IsValidSliceType rejects is dropped and the type cleared, so the next slice
				// tries again, while a slice whose header cannot be read is still appended.
				if (this._sliceType == -1 && this.TryReadSliceHeader(buffer, offset, count) && !this.IsValidSliceType(this._sliceType))
				{
					this._sliceType = -1;
					return;
				}
			}
			else if (nalRefIdc == 0)
			{
				return;
			}
			this._frameBuffer.Append(H264FrameBuilder.StartCode);
			this._frameBuffer.Append(buffer, offset, count);
			return;
		}
	}

	/// <summary>
	/// An empty buffer yields null. Otherwise the buffer is cleared even when BuildFrame returns
	/// null, and the finally block resets the slice type even if BuildFrame throws.
	/// </summary>
	public RawH264Frame GetNextFrame()
	{
		RawH264Frame result;
		try
		{
			if (this._frameBuffer.Length == 0)
			{
				result = null;
			}
			else
			{
				RawH264Frame rawH264Frame = this.BuildFrame();
				this._frameBuffer.Clear();
				result = rawH264Frame;
			}
		}
		finally
		{
			this._sliceType = -1;
		}
		return result;
	}

	public void Reset()
	{
		if (this.ResyncOnReset)
		{
			this._waitingForKeyFrame = true;
		}
		this._frameBuffer.Clear();
		this._sliceType = -1;
		this._chunkSplitter.ResetFragmentState();
	}

	public bool ResyncOnReset { get; set; } = true;

	// The owner's filter of the units (VideoStreamDecoder's PreprocessH264Data); a unit it refuses is dropped.
	public Func<byte[], int, int, bool> NalFilter;

	public static readonly uint StartCodeMask = 16777216U;

	public static readonly byte[] StartCode = new byte[]
	{
		0,
		0,
		0,
		1
	};

	protected byte[] ParameterSets;

	private int _framesSinceKeyFrame;

	private readonly IBytesMemoryManager _memoryManager;

	protected readonly Dictionary<int, byte[]> SpsById = new Dictionary<int, byte[]>();

	protected readonly Dictionary<int, byte[]> PpsById = new Dictionary<int, byte[]>();

	private bool _waitingForKeyFrame = true;

	private readonly Dictionary<NALPacketizationMode, PatternSearchWriter> _writers = new Dictionary<NALPacketizationMode, PatternSearchWriter>();

	/// <summary>
	/// -1 means no slice type has been read for the current frame yet.
	/// </summary>
	private int _sliceType = -1;

	private readonly ByteStreamBuffer _frameBuffer = new ByteStreamBuffer(10);

	private readonly BitReader _bitReader = new BitReader(new IdentityBitSource());

	private readonly NalChunkSplitter _chunkSplitter = new NalChunkSplitter();
}
