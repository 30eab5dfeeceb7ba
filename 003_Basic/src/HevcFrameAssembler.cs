/*
 * Turns an HEVC RTP payload stream into whole frames. PushPacket reads the NAL type from each
 * payload and unpacks aggregation, fragmentation and PACI packets through the depacketizer. The
 * result goes to a cached PatternSearchWriter for that mode, which calls back into ProcessNalu.
 * Parameter sets are parsed and cached by id. They are appended with start codes to one shared
 * frameBuffer, together with SEI and slice NAL units. A frame is cut from that buffer either by
 * GetNextFrame or, once pictures are seen to span several slices, when the next picture's first
 * slice arrives; in that case the result is left in lastProcessed. Each frame is typed by the last
 * slice type seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.ContentLevel.HEVC;
using Basic.Parsing.ContentLevel.Hevc;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

internal class HevcFrameAssembler {
    
    
   	public const int MaxLayers = 2;
	public const UInt32 MaxWindowSize = 0x00010000u;  
	
	static public readonly byte[] StartCode4 = new byte[4]{0, 0, 0, 1};
	static readonly byte[] StartCode3 = new byte[3]{0, 0, 1};
	
	readonly IBytesMemoryManager bytesMM;
	
	/// <summary>
	/// True once slice data has been appended to frameBuffer since the last cut; parameter sets and
	/// SEI alone never set it.
	/// </summary>
	bool hasFrameData;
	int pFramesCounter;
	/// <summary>
	/// Set when any VPS, SPS or PPS is new or changed, so that the codec info is rebuilt at the
	/// next I-frame.
	/// </summary>
	bool pendingSps;
	
	byte[] codecInfoBytes;
	
	/// <summary>
	/// Header of the first slice seen for the frame being built; GetNextFrame checks it to detect
	/// pictures split into several slices.
	/// </summary>
	SliceHeaderInfo currentSliceHeader;
	/// <summary>
	/// False until GetNextFrame has detached the first buffered data into storedHeaderBytes.
	/// </summary>
	bool isStartCompleteFile = false;
	/// <summary>
	/// Once true, frames are cut when a new picture's first slice arrives instead of in
	/// GetNextFrame.
	/// </summary>
	bool multiSliceFrames = false;
	/// <summary>
	/// Bytes held back by the first GetNextFrame call; they are prepended to the next completed
	/// frame or emitted alone by flushStoredHeader.
	/// </summary>
	IReferencedBytes storedHeaderBytes;
	
	/// <summary>
	/// Parameter sets keyed by their id; a later set with the same id and a different payload
	/// replaces the earlier one.
	/// </summary>
	readonly Dictionary<int, ParameterSetBase> vpsByIndex = new Dictionary<int, ParameterSetBase>();
	readonly Dictionary<int, ParameterSetBase> spsByIndex = new Dictionary<int, ParameterSetBase>();
	readonly Dictionary<int, ParameterSetBase> ppsByIndex = new Dictionary<int, ParameterSetBase>();
	
	readonly ByteStreamBuffer frameBuffer = new ByteStreamBuffer(10);
	readonly RtpHevcDepacketizer packetsHandler = new RtpHevcDepacketizer();
	
    /// <summary>
    /// One writer per packetization mode, created on first use and kept so that its state carries
    /// across packets.
    /// </summary>
    readonly Dictionary<RtspHevcPacketizationMode, PatternSearchWriter> methods
                = new Dictionary<RtspHevcPacketizationMode, PatternSearchWriter>();
    
    readonly RateLimitedLogger logger = new RateLimitedLogger(1800000, false);
	
	
    HevcSliceType slice_type = HevcSliceType.Undefined;
	/// <summary>
	/// While true, slice NAL units are parsed but not buffered, and P and B frames are dropped;
	/// AddParamToScore and I-frames clear it, and an unknown slice type sets it.
	/// </summary>
	bool wrongFrameState = true;
	
	public HevcFrameAssembler(IBytesMemoryManager bytesMM) {
		this.bytesMM = bytesMM;
	}

	/// <summary>
	/// Frame produced during pushing, either by a multi-slice cut or by flushStoredHeader; cleared
	/// at the start of every GetNextFrame call.
	/// </summary>
	public RawHevcFrame lastProcessed {
		get;
		private set;
	}

	/// <summary>
	/// Takes bits 1 to 6 of the first NAL header byte, skipping the top bit; for example 0x40 gives
	/// (0x40 &gt;&gt; 1) &amp; 0x3F = 32.
	/// </summary>
	public static HevcNaluType GetNaluType(int data) {
		return (HevcNaluType)((data >> 1) & 0x3F);
    }
	
	public void PushPacket(Byte[] data, Int32 offset, Int32 size) {
		RtspHevcPacketizationMode packetMode = (RtspHevcPacketizationMode)GetNaluType(data[offset]);
		
		// Aggregated, fragmented and PACI packets need unpacking before their NAL units can be
		// handled; other modes go straight to their writer.
		if (packetMode >= RtspHevcPacketizationMode.AP && packetMode <= RtspHevcPacketizationMode.PACI) {
			processSplitRTP(data, offset, size);
			return;
		}
		getMethod(packetMode).Write(data, offset, size);
	}
	
	protected virtual bool IsAcceptedNalu(byte[] data, int offset, int size) {
		return true;
	}
	
	
	private void processSplitRTP(byte[] data, int offset, int size) {
		RtspHevcPacketizationMode sliceType = (RtspHevcPacketizationMode)GetNaluType(data[offset]);
		IEnumerable<ByteDataChunk> extractedData;
		switch (sliceType) {
			case RtspHevcPacketizationMode.AP:
				extractedData = packetsHandler.ParseAggregatedUnits(data, offset, size, 0);
				break;
			case RtspHevcPacketizationMode.FU:
				extractedData = packetsHandler.ParseFragmentationUnit(data, offset, size, 0);
				break;
			case RtspHevcPacketizationMode.PACI:
				extractedData = packetsHandler.ParseReservedPacket(data, offset, size);
				break;
			default:
				ProcessNalu(data, offset, size);
				return;
		}
		// All chunks unpacked from one packet type go through that type's single cached writer.
		PatternSearchWriter method = getMethod(sliceType);
		foreach(var entry in extractedData) {
	    	method.Write(entry.Buffer, entry.BeginOffset, entry.Length);
	    }
	}
	
	private PatternSearchWriter getMethod(RtspHevcPacketizationMode sliceType) {
		PatternSearchWriter method;
		if (!methods.TryGetValue(sliceType, out method)) {
			// Single-NALU payloads are handed back to processSplitRTP, which ends in ProcessNalu
			// for non-split types; every other mode calls ProcessNalu directly.
			method = new PatternSearchWriter(
				sliceType == RtspHevcPacketizationMode.SINGLE_NALU ? processSplitRTP : (Action<byte[], int, int>) ProcessNalu,
				new HevcBitstreamReader(),
				StartCode4
			);
			methods.Add(sliceType, method);
		}
		return method;
	}
	
	
	public void ProcessNalu(byte[] data, int offset, int size) {
		// Empty input and units rejected by IsAcceptedNalu are ignored, as are NAL types not
		// listed below.
		if (size < 1 || !IsAcceptedNalu(data, offset, size)) return;
		
		switch (GetNaluType(data[offset])) {
			case HevcNaluType.NAL_VPS:
				processVPS(data, offset, size);
				break;
			case HevcNaluType.NAL_SPS:
				processSPS(data, offset, size);
				break;
			case HevcNaluType.NAL_PPS:
				processPPS(data, offset, size);
				break;
			case HevcNaluType.NAL_SEI_PREFIX:
			case HevcNaluType.NAL_SEI_SUFFIX:
				processSEI(data, offset, size);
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
				processVideo(data, offset, size);
				break;
			default:
				break;
		}
	}
	
	void processVPS(byte[] data, int offset, int size) {
		// A parameter set that follows slice data closes the pending frame first, so the set is
		// buffered ahead of the next picture rather than inside the current one.
		completePendingFrame();
		
		VideoParameterSet builder = VideoParameterSetReader.Parse(data, offset, size);
		AddParamToScore(builder, builder.VideoParameterSetId, vpsByIndex);
		frameBuffer.Append(StartCode4);
		frameBuffer.Append(data, offset, size);
	}
	
	void processSPS(byte[] data, int offset, int size) {
		completePendingFrame();
		
		SequenceParameterSet builder = SequenceParameterSetReader.Parse(data, offset, size);
		AddParamToScore(builder, builder.SequenceParameterSetId, spsByIndex);
		frameBuffer.Append(StartCode4);
		frameBuffer.Append(data, offset, size);
	}
	
	void processPPS(byte[] data, int offset, int size) {
		completePendingFrame();
		
		PictureParameterSet builder = PictureParameterSetParser.ParseParameterSet(data, offset, size);
		AddParamToScore(builder, builder.PpsId, ppsByIndex);
		frameBuffer.Append(StartCode4);
		frameBuffer.Append(data, offset, size);
	}
	
	void processSEI(byte[] data, int offset, int size) {
		completePendingFrame();

		// SEI units get the 3-byte start code, parameter sets the 4-byte one.
		frameBuffer.Append(StartCode3);
		frameBuffer.Append(data, offset, size);
	}
	
	void processVideo(byte[] data, int offset, int size) {
		// Slice headers are parsed against the cached PPS and SPS, so slices arriving before both
		// exist are dropped.
		if (ppsByIndex.Count == 0 || spsByIndex.Count == 0) {
			return;
		}
		
		SliceHeaderInfo builder = HevcSliceHeaderParser.ParseSliceHeader(data, offset, size, this.ppsByIndex, this.spsByIndex, logger);
		// A new picture starts here. With single-slice frames, the held-back header is emitted
		// alone. With multi-slice frames, the previous picture is completed now, before slice_type
		// is overwritten, so it is typed by its own last slice.
		if (builder.FirstSliceInPicture) {
			if (storedHeaderBytes != null && !multiSliceFrames) {
				flushStoredHeader();
			}
			if (multiSliceFrames) {
				completePendingFrame();
			}
		}
			
	    slice_type = builder.SliceType;
		
		if (this.currentSliceHeader == null) {
			this.currentSliceHeader = builder;
		}
				
		// Dropped slices still update slice_type and currentSliceHeader above.
		if (wrongFrameState)
			return;
				
		// The first slice of a picture gets the 4-byte start code, later slices the 3-byte one.
		byte[] picker = builder.FirstSliceInPicture ? StartCode4 : StartCode3;
		
        frameBuffer.Append(picker);
        frameBuffer.Append(data, offset, size);
        
        hasFrameData = true;
	}
	
	void completePendingFrame() {
		// Without slice data there is nothing to emit, so a run of parameter sets keeps
		// accumulating in frameBuffer.
		if (hasFrameData == false)
			return;

		ByteDataChunk buffer = frameBuffer.GetChunk();
		
		this.hasFrameData = false;
		this.currentSliceHeader = null;
		
		
		IReferencedBytes referencedBytes = null;
		// Example: a 120-byte stored header and a 900-byte chunk give a 1020-byte buffer with the
		// header at 0 and the chunk at 120. The combined buffer is released after generateFrame
		// has made its own referenced bytes from it.
		if (this.storedHeaderBytes != null) {
			referencedBytes = this.bytesMM.CreateReferencedBytes(this.storedHeaderBytes.Length + buffer.Length);
			ReferencedBytesExtensions.CopyFrom(referencedBytes, this.storedHeaderBytes, 0);
			ReferencedBytesExtensions.CopyFrom(referencedBytes, buffer, this.storedHeaderBytes.Length);
			buffer = new ByteDataChunk(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
			((IDisposable)this.storedHeaderBytes).Dispose();
			this.storedHeaderBytes = null;
		}
		
		this.lastProcessed = generateFrame(buffer);
		((IDisposable)referencedBytes)?.Dispose();
	}
	
	void flushStoredHeader() {
		// Emits the held-back header on its own, typed by the current slice_type.
		ByteDataChunk buffer = new ByteDataChunk(storedHeaderBytes.Buffer, storedHeaderBytes.Offset, storedHeaderBytes.Length);
		this.lastProcessed = generateFrame(buffer);
		((IDisposable)this.storedHeaderBytes).Dispose();
		this.storedHeaderBytes = null;
	}
	
	public RawHevcFrame GetNextFrame() {
		// Any frame left in lastProcessed must be read before this call.
		lastProcessed = null;
		if (frameBuffer.Length == 0)
			return null;
		if (hasFrameData == false)
			return null;
		// On the first call with slice data, everything buffered so far is detached into
		// storedHeaderBytes and no frame is returned.
		if (!isStartCompleteFile) {
			ByteDataChunk buffer = frameBuffer.GetChunk();
			currentSliceHeader = null;
			hasFrameData = false;
			storedHeaderBytes = this.bytesMM.CreateReferencedBytesFrom(buffer.Buffer, buffer.BeginOffset, buffer.Length);
			isStartCompleteFile = true;
			return null;
		}
		// If the frame's first slice was not the first in its picture, pictures span several
		// calls, so cutting moves to processVideo for good.
		if (currentSliceHeader?.FirstSliceInPicture == false)
			this.multiSliceFrames = true;
		currentSliceHeader = null;
		
		if (this.multiSliceFrames) 
			return null;
		
		ByteDataChunk frameChunk = frameBuffer.GetChunk();
		hasFrameData = false;
		return generateFrame(frameChunk);
	}
	
	
	RawHevcFrame generateFrame(ByteDataChunk buffer) {
		return generateFrame_(buffer);
	}
	
	RawHevcFrame generateFrame_(ByteDataChunk buffer) {
		IReferencedBytes referencedBytes = this.bytesMM.CreateReferencedBytesFrom(buffer.Buffer, buffer.BeginOffset, buffer.Length);

		// An I-frame rebuilds the codec info if parameter sets changed, re-enables P and B frames
		// and restarts the counter.
		if (slice_type == HevcSliceType.IntraSlice) {
			generateCodecInfoBytes();
			wrongFrameState = false;
			pFramesCounter = 0;
			return new RawHevcIFrame(referencedBytes, codecInfoBytes);
		}
		
		//P-Frame P-Frame Slice
	    if (slice_type == HevcSliceType.PredictedSlice) 
	    {
			if (wrongFrameState) {
				((IDisposable)referencedBytes).Dispose();
				return null;
			}
			
			// pFramesCounter counts P and B frames together since the last I-frame; the frame that
			// takes it past DefaultCodecLatency is released and the call throws.
			if (++pFramesCounter > VideoCodec2.DefaultCodecLatency) {
				((IDisposable)referencedBytes).Dispose();
			    throw new DataSizeOutOfRangeException($"Слишком большой размер GOV (более {VideoCodec2.DefaultCodecLatency}), уменьшите размер GOV в настройке камеры.");
			}
			
			return new RawHevcPFrame(referencedBytes);
		}

		//B Frame 
		if (slice_type == HevcSliceType.DirectPredictedSlice ) 
		{
			if (wrongFrameState) {
				((IDisposable)referencedBytes).Dispose();
				return null;	
			}
			
			if (++pFramesCounter > VideoCodec2.DefaultCodecLatency) {
				((IDisposable)referencedBytes).Dispose();
			    throw new DataSizeOutOfRangeException($"Слишком большой размер GOV (более {VideoCodec2.DefaultCodecLatency}), уменьшите размер GOV в настройке камеры.");
			}
			
			return new RawHevcBFrame(referencedBytes);
		}

        // Any other slice type releases the bytes and blocks P and B frames until an I-frame or
        // parameter set clears the state.
        LogFacade.LogDebugMessage(string.Format("Неверный тип кадра: {0}", slice_type));
        ((IDisposable)referencedBytes).Dispose();
        wrongFrameState = true;
        return null;
	}
		
	void AddParamToScore(ParameterSetBase builder, int index, Dictionary<int, ParameterSetBase> dict) {
		// Any parameter set clears wrongFrameState; identical repeats leave the dictionary and
		// pendingSps untouched.
		wrongFrameState = false;
		
		ParameterSetBase currentParam;
		if (!dict.TryGetValue(index, out currentParam)) {
			pendingSps = true;
			dict.Add(index, builder);
		}
		else if (!ByteSearch.RangeEquals(currentParam.Payload, 0, currentParam.PayloadSize, builder.Payload, 0, builder.PayloadSize)) {
			pendingSps = true;
			dict[index] = builder;
		}
	}
	
	void generateCodecInfoBytes() {
		if (pendingSps) {
			// Each set costs 4 start-code bytes plus its payload. For example, one 24-byte VPS,
			// one 40-byte SPS and one 8-byte PPS give 28 + 44 + 12 = 84 bytes, laid out VPS first,
			// then SPS, then PPS.
			int VPSs_Byte = StartCode4.Length * vpsByIndex.Count + vpsByIndex.Values.Sum(x => x.PayloadSize);
			int SPSs_Byte = StartCode4.Length * spsByIndex.Count + spsByIndex.Values.Sum(x => x.PayloadSize);
			int PPSs_Byte = StartCode4.Length * ppsByIndex.Count + ppsByIndex.Values.Sum(x => x.PayloadSize);

			int allByte = VPSs_Byte + SPSs_Byte + PPSs_Byte;
			codecInfoBytes = new byte[allByte];
			int index = 0;
			
			foreach (var entry in vpsByIndex.Values) {
				System.Buffer.BlockCopy(StartCode4, 0, codecInfoBytes, index, StartCode4.Length);
				index += StartCode4.Length;
				System.Buffer.BlockCopy(entry.Payload, 0, codecInfoBytes, index, entry.PayloadSize);
				index += entry.PayloadSize;
			}

			foreach (var entry in spsByIndex.Values) {
				System.Buffer.BlockCopy(StartCode4, 0, codecInfoBytes, index, StartCode4.Length);
				index += StartCode4.Length;
				System.Buffer.BlockCopy(entry.Payload, 0, codecInfoBytes, index, entry.PayloadSize);
				index += entry.PayloadSize;
			}

			foreach (var entry in ppsByIndex.Values) {
				System.Buffer.BlockCopy(StartCode4, 0, codecInfoBytes, index, StartCode4.Length);
				index += StartCode4.Length;
				System.Buffer.BlockCopy(entry.Payload, 0, codecInfoBytes, index, entry.PayloadSize);
				index += entry.PayloadSize;
			}
		}
		
		// When nothing changed, the previous codecInfoBytes array is reused.
		this.pendingSps = false;
	}
	
	public void ResetState() {
		// Returns to the start-up state, so the next buffered data is again detached as a header
		// and slices are dropped until wrongFrameState is cleared; cached parameter sets,
		// codecInfoBytes and pFramesCounter are kept.
		this.wrongFrameState = true;
		this.frameBuffer.Clear();
		this.slice_type = HevcSliceType.Undefined;
		this.packetsHandler.ResetState();
		((IDisposable)this.storedHeaderBytes)?.Dispose();
		this.storedHeaderBytes = null;
		((IDisposable)lastProcessed?.UndecodedRefData)?.Dispose();
		this.lastProcessed = null;
		this.multiSliceFrames = false;
		this.isStartCompleteFile = false;
		this.currentSliceHeader = null;
	}
}
