using System;
using System.Collections.Generic;
using Gardalor;
using Basic.Parsing;
using Basic.Parsing.ContentLevel.H264;

public class H264StreamParser
{
	protected IBytesMemoryManager MemoryManager;

	public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);
	public FrameReadyHandler FrameReady;

	protected byte[] SPS;
	protected Gardalor.Frames.RawFrame[] FramePool;//Альтернативный массив RawFrame

	protected Int64 _i64NALUnitCount;
	protected Int64 ByteCounter;
	protected Int64 FrameCounter;
	protected Int64 GopFrameCount;

	//поля, которые мы объявляем здесь, а не внутри метода - так как у нас валится приложение в FlvConvert
	//в этом методе создаётся слишком много локальных объектов
	private int _NALsliceType;

	byte[] _seqParameterSetNALUnitBytes;
	byte[] _picParameterSetNALUnitBytes;

	int _ofs;
	private int _NALUnitOfs;
	private bool isFirstSlice;
	private int _i32NALUnitLen;

	/// <summary>
	/// Splits on the 3-byte start code 00 00 01 and puts a zero in front of each piece, so every
	/// piece begins with a 4-byte start code. Null or empty input gives an empty list.
	/// </summary>
	public static List<byte[]> SplitH264SliceNuits(byte[] _data)
	{
		byte[] delim = new byte[] {0, 0, 1};
		List<byte[]> slices = new List<byte[]>(4);

		if (_data == null || delim == null || _data.Length < 1 || delim.Length < 1)
			return slices;
		else
		{
			int ind = BytesArray.IndexOfSequence(_data, delim, 0, _data.Length);
			while(ind >= 0)
			{
				if (ind + delim.Length > _data.Length) break;
				int next_ind = BytesArray.IndexOfSequence(_data, delim, ind + delim.Length, _data.Length - ind - delim.Length);
				// If the next start code is found, the piece runs only up to it; otherwise the
				// piece runs to the end of the data.
				if (next_ind > 0)
				{
					byte[] buf = new byte[next_ind - ind + 1];
					buf[0] = 0;
					Buffer.BlockCopy(_data, ind, buf, 1, buf.Length - 1);
					slices.Add(buf);
				}
				else
				{
					byte[] buf = new byte[_data.Length - ind + 1];
					buf[0] = 0;
					Buffer.BlockCopy(_data, ind, buf, 1, buf.Length - 1);
					slices.Add(buf);
				};
				
				ind = next_ind;
			};
		};

		return slices;
	}

	/// <summary>
	/// The pool holds 512 slots for frames going out.
	/// </summary>
	const System.Int32 _outputFrameBufferCapacity = 512;//Емкость буфера для отдачи кадров - ёмкости хватает для 10-20 секунд кадров, это должно "позволить выжить приложению", если там что-то заклинит
	protected bool WaitingForIdr = true;


	//РАБОТА С FramePool не locked, то есть выполняется в один поток - в потоке декодера  
	protected SliceHeaderParser SliceParser = new SliceHeaderParser();
	protected SliceHeaderParser ParameterSetComparer = new SliceHeaderParser();

	private FrameBuffer _FrameBuffer = new FrameBuffer();

	public H264StreamParser()
	{
		// The memory manager is created with sizes 16777216 (16 MiB) and 524288 (512 KiB).
		MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216, 524288);
		FramePool = new Gardalor.Frames.RawFrame[_outputFrameBufferCapacity];
	}

	public void Reset()
	{
		// The parser goes back to waiting for fresh SPS/PPS and a key frame. _FrameBuffer and its
		// SpecInitData are left as they are.
		WaitingForIdr = true;

		SPS = null;
		_seqParameterSetNALUnitBytes = null;			
		_picParameterSetNALUnitBytes = null;

		SliceParser = new SliceHeaderParser();
	}

	protected int isNALUnitType(byte[] input, int ofs)
	{
		return input[ofs] & 0x1F;
	}

	private void mindSPSandPPS()
	{
		//Попытаться сформировать SPS PPS кадр
		byte[] buf = new byte[_seqParameterSetNALUnitBytes.Length + _picParameterSetNALUnitBytes.Length];
		Buffer.BlockCopy(_seqParameterSetNALUnitBytes, 0, buf, 0, _seqParameterSetNALUnitBytes.Length);
		Buffer.BlockCopy(_picParameterSetNALUnitBytes, 0, buf, _seqParameterSetNALUnitBytes.Length, _picParameterSetNALUnitBytes.Length);

		// SPS is only replaced when the joined SPS+PPS parse returns 0. If it fails, the previous
		// parameter sets stay in use.
		if (ParameterSetComparer.parseNALUnit(buf) == 0)
		{
			SPS = buf;
			_FrameBuffer.SpecInitData = SPS;
			SliceParser.parseNALUnit(SPS);
		};

	}

	protected void sendFrameToReceiver(FrameBuffer frameBuffer, Guid deviceId, ref long correspondingUtcTimeMs)
	{
		if (frameBuffer._NALsliceType == -1) { Logger.log("frameBuffer.NALsliceType == -1"); return; };
		if (frameBuffer.SpecInitData == null) { Logger.log("frameBuffer.SpecInitData == null"); return; };

		// An IDR frame starts with SpecInitData. For example, a 30-byte SPS+PPS and segments of 4
		// and 1000 bytes give a 1034-byte output.
		H264_FrameTypes iFrameType = SliceHeaderParser.ToFrameType(frameBuffer._NALsliceType);

		int totalMemory = 0;
		if (iFrameType == H264_FrameTypes.IDRFrame)
			totalMemory += frameBuffer.SpecInitData.Length;

		foreach (BytesArray.NalSegment rds in frameBuffer.NalSegments)
			totalMemory += rds.LenInBytes;

		byte[] output = null;
		output = new byte[totalMemory];
		{
			int offset = 0;
			if (iFrameType == H264_FrameTypes.IDRFrame)
			{
				Buffer.BlockCopy(frameBuffer.SpecInitData, 0, output, offset, frameBuffer.SpecInitData.Length);
				offset += frameBuffer.SpecInitData.Length;
			}
			foreach (BytesArray.NalSegment rds in frameBuffer.NalSegments)
			{
				Buffer.BlockCopy(rds.Buffer, rds.InitialOffset, output, offset, rds.LenInBytes);
				offset += rds.LenInBytes;
			};


			Gardalor.Frames.Video.RawH264Frame ret = null;
			switch (iFrameType)
			{
				case H264_FrameTypes.PFrame:
					// P frames are dropped until the first IDR, because the decoder cannot use
					// them without a key frame to refer to.
					if (!WaitingForIdr)
					{
						Gardalor.Frames.Video.RawH264PFrame frame = new Gardalor.Frames.Video.RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(output));
						ret = _GopAdjuster(frame);
					}
					break;
				case H264_FrameTypes.IDRFrame:
					Gardalor.Frames.Video.RawH264IFrame frame1 = new Gardalor.Frames.Video.RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(output));
					ret = _milestoneIFrame(frame1);
					WaitingForIdr = false;
					break;
				case H264_FrameTypes.BFrame:
					// B frames are not accepted at all. The exception goes straight back to
					// whoever is reading the stream.
					throw new Exception("Неверный тип КАДРА : тип кадра = B");
				default:
					Logger.log("Неверный тип КАДРА (кадр не является I, P, B)");
					if (!WaitingForIdr)
					{
						Logger.log("Генерим P-кадр");
						Gardalor.Frames.Video.RawH264PFrame frame2 = new Gardalor.Frames.Video.RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(output));
						ret = _GopAdjuster(frame2);
					};
					break;
			};
			if (ret != null)
			{
				// FrameReady has no null check, so a subscriber must be attached before frames are
				// produced.
				FrameReady(ret);
			}
		}
	}


	public void ReadDataLengthEncoded(byte[] inputBuf, Int32 iofs, Int32 ilen, bool generateFrames, Guid deviceId, ref long correspondingUtcTimeMs)
	{
		// Input is one NAL unit behind a 4-byte prefix, so the NAL header sits at iofs + 4; at
		// least 5 bytes are needed to read it.
		if (inputBuf == null || ilen < 5 || inputBuf.Length - iofs < ilen) return;
		_ofs = 0;

		isFirstSlice = false;

		int nalUNitType = isNALUnitType(inputBuf, iofs + 4);
		if (nalUNitType == (int)H264_NALUnitTypes.SequenceParameterSetUnit ||
			nalUNitType == (int)H264_NALUnitTypes.PictureParameterSetUnit)
		{
			//Установить SeqParameterset кадр
			bool hasUpdateSPS_PPS = false;
			if (nalUNitType == (int)H264_NALUnitTypes.SequenceParameterSetUnit)
			{
				//бывает, что down-stream камера шлет SPS-ы
				if (!BytesArray.RegionEquals(_seqParameterSetNALUnitBytes, 0, _seqParameterSetNALUnitBytes == null ? 0 : _seqParameterSetNALUnitBytes.Length,
					inputBuf, iofs, ilen))
				{
					_seqParameterSetNALUnitBytes = new byte[ilen];
					Array.Copy(inputBuf, iofs, _seqParameterSetNALUnitBytes, 0, ilen);
					hasUpdateSPS_PPS = true;
				};
			}
			else
			{
				if (!BytesArray.RegionEquals(_picParameterSetNALUnitBytes, 0, _picParameterSetNALUnitBytes == null ? 0 : _picParameterSetNALUnitBytes.Length,
					inputBuf, iofs, ilen))
				{
					_picParameterSetNALUnitBytes = new byte[ilen];
					Array.Copy(inputBuf, iofs, _picParameterSetNALUnitBytes, 0, ilen);
					hasUpdateSPS_PPS = true;
				};
			};

			if (hasUpdateSPS_PPS && _seqParameterSetNALUnitBytes != null && _picParameterSetNALUnitBytes != null && _seqParameterSetNALUnitBytes.Length > 0 && _picParameterSetNALUnitBytes.Length > 0)
			{
				// When SPS+PPS is first set up, the call returns straight away. Frames that came
				// before it are of no use.
				if (SPS == null)
				{
					mindSPSandPPS();
					return;//Ранее пришедшие кадры ни к чему
				}
				else
				{
					mindSPSandPPS();//переинициализируем камеру - возможно источник изменился
				}
			};
			return;
		}

		// Slices are ignored until an SPS+PPS pair has been parsed, because without it the slice
		// type cannot be decoded.
		if (!SliceParser.isInitialized()) return;

		int nalBitOfs = 1;
		if (nalUNitType == (int)H264_NALUnitTypes.NonIDRPictureSlice ||//non-IDR - то, что мы обозвали pFrame
					nalUNitType == (int)H264_NALUnitTypes.IDRPictureSlice)
		{
			//Да! Мы тут формируем один кадр - ориентированный на джипеговский RawH264Frame
			nalBitOfs = SliceParser.decodeNALSliceTypeUExpGolomb(inputBuf, iofs + 4, ref _FrameBuffer._NALsliceType, ref _NALUnitOfs);
			_ofs = 0;
		}
		else if (nalUNitType == (int)H264_NALUnitTypes.SEI) return;
		else if (nalUNitType == (int)H264_NALUnitTypes.SequenceParameterSetExtensionUnit) return;//другое формирование
		else if (nalUNitType == 0 ||
					(nalUNitType >= 2 && nalUNitType <= 4) ||
					(nalUNitType >= (int)H264_NALUnitTypes.AccessUnitDelimiter && nalUNitType <= (int)H264_NALUnitTypes.Unspecified_23))
			return;
		else if (nalUNitType == (int)H264_NALUnitTypes.FragmentationUnitA)//пакет фрагментации
		{
			if (ilen < 6) return;
			if ((inputBuf[iofs + 5] & 0x80) == 0x80)//начало пакета!!!
			{
				nalBitOfs = SliceParser.decodeNALSliceTypeUExpGolomb(inputBuf, iofs + 5, ref _FrameBuffer._NALsliceType, ref _NALUnitOfs);
				_ofs = 5;//нам нужно начать кадр с этого места
				// Rebuilds the original NAL header in place of the FU header: forbidden and NRI
				// bits from the FU indicator plus the real type from the FU header. This writes
				// into the caller's buffer, and the segment then starts at offset 5 with that
				// rebuilt byte.
				inputBuf[iofs + 5] = (byte)((inputBuf[iofs + 4] & 0xE0) + (inputBuf[iofs + 5] & 0x1F));
				isFirstSlice = true;
			}
			else if ((inputBuf[iofs + 5] & 0x40) == 0x40)//последний кадр в фрагментации!!! - для нас в этом потоке это так же не важно, важно только набрать весь out
				_ofs = 6;
			else
				_ofs = 6;
		}

		else if (nalUNitType == (int)H264_NALUnitTypes.STAP_A)
		{
			//Этот тип пакета кадра - в нашем потоке для нас не встречается, однако по спецификации обрабатывать его следует
			int offs = iofs + 5;
			// Each aggregated unit has a 2-byte big-endian size followed by that many bytes. A
			// size running past the packet end stops the loop, so a truncated last unit is
			// dropped.
			while (offs + 1 < iofs + ilen)
			{
				ushort w = (ushort)((inputBuf[offs + 1] | inputBuf[offs] << 8));
				offs += 2;
				if (offs + w > iofs + ilen) break;//как бы out of slice
				// Each unit is given a 4-byte start code so the recursive call finds its NAL
				// header at offset 4, as it does for a direct packet.
				byte[] sl = new byte[w + 4];
				sl[0] = sl[1] = sl[2] = 0;
				sl[3] = 1;
				Buffer.BlockCopy(inputBuf, offs, sl, 4, w);
				ReadDataLengthEncoded(sl, 0, sl.Length, generateFrames, deviceId, ref correspondingUtcTimeMs);
				offs += w;
			};
			return;
		}
		else if (nalUNitType == (int)H264_NALUnitTypes.FragmentationUnitB)//пакет фрагментации 29, с DON.
		{
			if (ilen < 8) return;
			if ((inputBuf[iofs + 5] & 0x80) == 0x80)//начало пакета!!!
			{
				// For FU-B the two DON bytes follow the FU header, so the rebuilt NAL header goes
				// at offset 7, the byte just before the payload, and the segment starts there.
				inputBuf[iofs + 7] = (byte)((inputBuf[iofs + 4] & 0xE0) + (inputBuf[iofs + 5] & 0x1F));
				nalBitOfs = SliceParser.decodeNALSliceTypeUExpGolomb(inputBuf, iofs + 7, ref _FrameBuffer._NALsliceType, ref _NALUnitOfs);
				isFirstSlice = true;
				_ofs = 7;//нам нужно начать кадр с этого места
			}
			else if ((inputBuf[iofs + 5] & 0x40) == 0x40)//последний кадр в фрагментации!!! - для нас в этом потоке это так же не важно, важно только набрать весь out
				_ofs = 8;
			else
				_ofs = 8;
		}
		else if (nalUNitType == (int)H264_NALUnitTypes.STAP_B)
		{
			//Этот тип пакета кадра - в нашем потоке для нас не встречается, однако по спецификации обрабатывать его следует
			int offs = iofs + 7;
			while (offs + 1 < iofs + ilen)
			{
				ushort w = (ushort)((inputBuf[offs + 1] | inputBuf[offs] << 8));
				offs += 2;
				if (offs + w > iofs + ilen) break;//как бы out of slice

				byte[] sl = new byte[w + 4];
				sl[0] = sl[1] = sl[2] = 0;
				sl[3] = 1;
				Buffer.BlockCopy(inputBuf, offs, sl, 4, w);
				ReadDataLengthEncoded(sl, 0, sl.Length, generateFrames, deviceId, ref correspondingUtcTimeMs);
				offs += w;
			};
			return;
		}
		else
		{
			nalBitOfs = 9;//1 - NAL_UNIT ; 8 - S E I
		};

		if (isFirstSlice)
		{
			// Only the first fragment gets a start code; later fragments append payload only, so
			// the fragments join into one NAL unit.
			_FrameBuffer.NalSegments.Add(new BytesArray.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));//Сюда только придёт START CODE
		}
		// The segment keeps a reference to inputBuf rather than a copy, so the caller must not
		// reuse that buffer until the frame has been sent or the segments cleared.
		_FrameBuffer.NalSegments.Add(new BytesArray.NalSegment(inputBuf, iofs + _ofs, ilen - _ofs)); //Сюда придёт STARTCODEless buffer 
		_i32NALUnitLen = _NALUnitOfs;

		// With generateFrames false, segments keep piling up in _FrameBuffer until a later call
		// sends them or GenerateFramesForExpired flushes them.
		if (generateFrames)
		{
			sendFrameToReceiver(_FrameBuffer, deviceId, ref correspondingUtcTimeMs);
			_FrameBuffer.NalSegments.Clear();
		}
	}

	public void GenerateFramesForExpired(Guid deviceId, ref long correspondingUtcTimeMs)
	{
		// Does nothing when there is nothing buffered or no parameter sets are known yet.
		if (_FrameBuffer.NalSegments.Count < 1 || _FrameBuffer.SpecInitData == null)
			return;

		sendFrameToReceiver(_FrameBuffer, deviceId, ref correspondingUtcTimeMs);
		_FrameBuffer.NalSegments.Clear();
	}


	protected Gardalor.Frames.Video.RawH264IFrame _milestoneIFrame(Gardalor.Frames.Video.RawH264IFrame rawH264IFrame)
	{
		// Each IDR resets the GOP count and takes the SPS+PPS that is current at that moment.
		GopFrameCount = 0;
		rawH264IFrame.SpecInitData = SPS;

		return rawH264IFrame;
	}
	protected Gardalor.Frames.Video.RawH264PFrame _GopAdjuster(Gardalor.Frames.Video.RawH264PFrame rawH264ForStreamingFrame)
	{
		// Counts P frames since the last IDR. Passing MaxGovLength throws, and the stream is
		// refused.
		GopFrameCount++;
		if (GopFrameCount > StaticCameraSettings.MaxGovLength)
			throw new ApplicationException("Слишком большой размер GOV (более "+StaticCameraSettings.MaxGovLength+"), уменьшите размер GOV в настройке камеры.");

		return rawH264ForStreamingFrame;
	}

	public class FrameBuffer
	{
		public byte[] SpecInitData;
		public List<BytesArray.NalSegment> NalSegments = new List<BytesArray.NalSegment>();
		/// <summary>
		/// A value of -1 means no slice type has been decoded yet; frames in that state are not
		/// sent.
		/// </summary>
		public int _NALsliceType = -1;

		public FrameBuffer()
		{
		}

		public FrameBuffer(byte[] specInitData)
		{
			SpecInitData = specInitData;
		}
	}
}
