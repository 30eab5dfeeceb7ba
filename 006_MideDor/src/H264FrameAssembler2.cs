#region Using directives

using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;
using System.Collections.Concurrent;


#endregion

/// <summary>
/// Компонент кубика H264 декодера, собирает фреймы на основе потока
/// NALU
/// </summary>
public class H264FrameAssembler2
{
	/// <summary>
	/// Конструктор
	/// </summary>
	public H264FrameAssembler2()
	{
		MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16 * 1024 * 1024, 512 * 1024);
		FramePool = new RawFrame[512];
	}
	
	/// <summary>
	/// Переинициализация параметров потока
	/// </summary>
	public void Reset()
	{
		AwaitingKeyFrame = true;
		fullSPS = null;
		fullPPS = null;
		SpecInitData = null;
		sliceHeaderReader = new SliceHeaderParser();
		_frameBuffer = new FrameBuffer();
	}

	/// <summary>
	/// Буфер кадра
	/// </summary>
	public class FrameBuffer
	{
		
		/// <summary>
		/// Создает пустой буфер
		/// </summary>
		public FrameBuffer() {}

		/// <summary>
		/// Создает буфер из хидера
		/// </summary>
		public FrameBuffer(byte[] _header)
		{
			SpecInitData = _header;
		}

		/// <summary>
		/// Данные специального заголовка
		/// </summary>
		public byte[] SpecInitData;

		/// <summary>
		/// Множество частей NALU - собранный фрейм
		/// </summary>
		public System.Collections.Generic.List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();

		/// <summary>
		/// Тип слайса (должен быть I или P)
		/// </summary>
		public int SliceType = -1;
	}

	/// <summary>
	/// Делегат обработки готового фрейма - видео кадра
	/// </summary>
	/// <param name="_frame">Видеокадр</param>
	public delegate void FrameHandler(RawH264Frame _frame);
	/// <summary>
	/// Делегат обработки готового фрейма - видео кадра
	/// </summary>
	public FrameHandler FrameReceived;

	/// <summary>
	/// Управляющая переменная, ожидается I кадр после инициализации?
	/// </summary>
	protected bool AwaitingKeyFrame = true;
	/// <summary>
	/// Буфер кадра
	/// </summary>
	private FrameBuffer _frameBuffer = new FrameBuffer();
	/// <summary>
	/// Управляемый буфер данных
	/// </summary>
	protected IBytesMemoryManager MemoryManager;
	/// <summary>
	/// Последо специальных данных поддержки формата H.264 (SPS + PPS)
	/// </summary>
	protected byte[] SpecInitData = null;
	/// <summary>
	/// Последние полученные PPS и SPS
	/// </summary>
	private byte[] fullPPS = null;
	private byte[] fullSPS = null;
	
	/// <summary>
	/// Кэш полученых фреймов
	/// </summary>
	protected RawFrame[] FramePool;
	
	protected long ReceivedCount = 0;
	protected long DroppedCount = 0;
	protected long LastCount = 0;
	/// <summary>
	/// Количество P-кадров после последнего I-кадра
	/// </summary>
	protected long FrameCount = 0;
	
	/// <summary>
	/// Разбор заголовков слайсов
	/// </summary>
	protected SliceHeaderParser sliceHeaderReader = new SliceHeaderParser();
	/// <summary>
	/// Проверка набора параметров SPS + PPS
	/// </summary>
	protected SliceHeaderParser paramSetParser = new SliceHeaderParser();

	public static List<byte[]> SplitNalUnits(byte[] b)
	{
		byte[] pattern = new byte[] { 0x00, 0x00, 0x01 };
		List<byte[]> res = new List<byte[]>(4);
		
		if (b == null || pattern == null || b.Length < 1 || pattern.Length < 1)
		{
			return res;
		}

		int idx = ByteSearch.IndexOf2(b, pattern, 0, b.Length);
		while (idx >= 0)
		{
			if (idx + pattern.Length > b.Length)
			{
				break;
			}
			int res2 =
				ByteSearch.IndexOf2(b, pattern, idx + pattern.Length, b.Length - idx - pattern.Length);
			if (res2 > 0)
			{
				byte[] pp = new byte[res2 - idx + 1];
				pp[0] = 0x00;
				Buffer.BlockCopy(b, idx, pp, 1, pp.Length - 1);
				res.Add(pp);
			}
			else
			{
				byte[] pp = new byte[b.Length - idx + 1];
				pp[0] = 0x00;
				Buffer.BlockCopy(b, idx, pp, 1, pp.Length - 1);
				res.Add(pp);
			}
			idx = res2;
		}
		return res;
	}

	/// <summary>
	/// Обработка NAL-блоков. Может вызвать события процессинга фрейма.
	/// </summary>
	/// <param name="nalSet">Набор полных NALU</param>
	protected void AssembleFrame(FrameBuffer nalSet, Guid _frameSource, ref long ch)
	{
		if (nalSet.SliceType == -1)
		{
			Logger.Log("frameBuffer.NALsliceType == -1");
			return;
		}
		if (nalSet.SpecInitData == null)
		{
			Logger.Log("frameBuffer.SpecInitData == null");
			return;
		}
		H264_FrameTypes type = SliceHeaderParser.ToFrameType(nalSet.SliceType);
		int length = 0;
		if (type == H264_FrameTypes.I)
		{
			length += nalSet.SpecInitData.Length;
		}
		foreach (var _np in nalSet.Segments)
		{
			length += _np.NaluLength;
		}
		byte[] toFill = null;
		toFill = new byte[length];
		int curPos = 0;
		// тип кадра I, надо писать 
		if (type == H264_FrameTypes.I)
		{
			Buffer.BlockCopy(nalSet.SpecInitData, 0, toFill, curPos, nalSet.SpecInitData.Length);
			curPos += nalSet.SpecInitData.Length;
		}

		foreach (ByteSearch.ByteSegment np in nalSet.Segments)
		{
			Buffer.BlockCopy(np.NaluData, np.NaluDataOffset, toFill, curPos, np.NaluLength);
			curPos += np.NaluLength;
		}

		RawH264Frame ret = null;
		switch (type)
		{
			case H264_FrameTypes.P:
				if (!AwaitingKeyFrame)
				{
					RawH264PFrame pFrame =
						new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(toFill));
					ret = CountPFrame(pFrame);
				}
				break;
			case H264_FrameTypes.I:
				RawH264IFrame i = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(toFill));
				ret = ProcessIFromPIFrame(i);
				AwaitingKeyFrame = false;
				break;
			case H264_FrameTypes.B:
				// По поводу Блоков - предсказателей впереди, надо еще посмотреть как их слать по
				// сети - хорошо ли?
				throw new Exception("Неверный тип КАДРА : тип кадра = B");
			default:
				throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
		}
		if (ret != null)
		{
			FrameReceived(ret);
		}
	}

	/// <summary>
	/// Обработка частей NALU
	/// </summary>
	/// <param name="b">Данные фрагмента</param>
	/// <param name="offset">Смещение в байтах от начала буфера</param>
	/// <param name="length">Количество для обработки</param>
	public void ParseNalUnit(byte[] b, int offset, int length, bool isComplete, Guid frameSource, ref long ch)
	{
		if (b == null || length < 5 || (b.Length - offset) < length)
			return;
		fieldOffset = 0;
		sliceTypeBool = false;
		int curNaluT = GetNalUnitType(b, offset + 4);
		if (curNaluT == 7 || curNaluT == 8) // SPS, PPS
		{
			bool _isSet = false;
			if (curNaluT == 7)
			{
				if (!ByteSearch.RangeEquals(fullSPS, 0, fullSPS == null ? 0 : fullSPS.Length, b, offset, length))
				{
					fullSPS = new byte[length];
					Array.Copy(b, offset, fullSPS, 0, length);
					_isSet = true;
				}
			}
			else
			{
				if (!ByteSearch.RangeEquals(fullPPS, 0, fullPPS == null ? 0 : fullPPS.Length, b, offset, length))
				{
					fullPPS = new byte[length];
					Array.Copy(b, offset, fullPPS, 0, length);
					_isSet = true;
				}
			}
			if (_isSet)
			{
				if (fullPPS != null && fullSPS != null &&
					fullPPS.Length != 0 && fullSPS.Length != 0)
				{
					if (SpecInitData == null)
					{
						SetFullParamSet();
					}
					else
						SetFullParamSet();
				}
			}
			return;
		}
		if (!sliceHeaderReader.SPPSReceived() && curNaluT != 24 && curNaluT != 25)
			return;
		int index = 1;
		if (curNaluT == 5 || curNaluT == 1) // IDR, non-IDR
		{
			index = sliceHeaderReader.ReadSliceHeader(b, offset + 4, ref _frameBuffer.SliceType, ref sliceInfo);
			fieldOffset = 0;
		}
		else if (curNaluT == 6)
		{
			// Дополнительная информация
			return;
		}
		else if (curNaluT == 0 ||
				 curNaluT == 2 ||
				 curNaluT == 3 ||
				 curNaluT == 4 ||
				 (curNaluT >= 9 && curNaluT <= 23))
		{
			Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + curNaluT);
			return;
		}
		else if (curNaluT == 28) // FU-A, RFC3984
		{
			if (b.Length - offset < 6) return;
			if ((b[offset + 5] & 0x80) == 0x80)
			{
				index = sliceHeaderReader.ReadSliceHeader(b, offset + 5, ref _frameBuffer.SliceType,
										   ref sliceInfo);
				fieldOffset = 5;
				b[offset + 5] = (byte)((b[offset + 4] & 0xe0) + (b[offset + 5] & 0x1f));
				sliceTypeBool = true;
			}
			else if ((b[offset + 5] & 0x40) == 0x40)
			{
				fieldOffset = 6;
			}
			else
			{
				fieldOffset = 6;
			}

		}
		else if (curNaluT == 24) // STAP-A
		{
			int tsize = offset + 5;
			while (tsize + 2 <= offset + length)
			{
				ushort size = (UInt16)(b[tsize + 1] | (b[tsize + 0] << 8));
				tsize += 2;
				if (tsize + size > offset + length)
					break;
				byte[] tnalu = new byte[size + 4];
				tnalu[3] = 1;
				Buffer.BlockCopy(b, tsize, tnalu, 4, size);
				ParseNalUnit(tnalu, 0, tnalu.Length, isComplete && tsize + size >= offset + length, frameSource, ref ch);
				tsize += size;
			}
			return;
		}
		else if (curNaluT == 29) // FU-B
		{
			if (b.Length - offset < 8) return;
			if ((b[offset + 5] & 0x80) == 0x80)
			{
				b[offset + 7] = (byte)((b[offset + 4] & 0xe0) +
											(b[offset + 5] & 0x1f));
				index = sliceHeaderReader.ReadSliceHeader(b, offset + 7, ref _frameBuffer.SliceType,
										   ref sliceInfo);
				sliceTypeBool = true;
				fieldOffset = 7;
			}
			else if ((b[offset + 5] & 0x40) == 0x40)
			{
				fieldOffset = 8;
			}
			else
			{
				fieldOffset = 8;
			}
		}
		else if (curNaluT == 25) // STAP-B
		{
			int tsize = offset + 5 + 2;
			while (tsize + 2 <= offset + length)
			{
				ushort size = (UInt16)(b[tsize + 1] | (b[tsize + 0] << 8));
				tsize += 2;
				if (tsize + size > offset + length)
					break;
				byte[] tnalu = new byte[size + 4];
				tnalu[3] = 1;
				Buffer.BlockCopy(b, tsize, tnalu, 4, size);
				ParseNalUnit(tnalu, 0, tnalu.Length, isComplete && tsize + size >= offset + length, frameSource, ref ch);
				tsize += size;
			}
			return;
		}
		if (sliceTypeBool)
		{
			_frameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
		}

		_frameBuffer.Segments.Add(new ByteSearch.ByteSegment(b, offset + fieldOffset,
			length - fieldOffset));
		lastSliceInfo = sliceInfo;

		// Если сегмент NALU целый, вызываем конечную обработку
		if (isComplete == true)
		{
			try
			{
				AssembleFrame(_frameBuffer, frameSource, ref ch);
			}
			finally
			{
				_frameBuffer.Segments.Clear();
			}
		}
	}

	public void Flush(Guid frameSource, ref long ch)
	{
		if (_frameBuffer.Segments.Count < 1)
			return;
		if (_frameBuffer.SpecInitData == null)
			return;
		AssembleFrame(_frameBuffer, frameSource, ref ch);
		_frameBuffer.Segments.Clear();
		return;
	}

	/// <summary>
	/// Таблица 7-1 из ITU-T H.264
	/// 1 non-IDR] - non-IDR семпл7 слайсия оригинального кадра
	/// 5 IDR - IDR семпл слайса оригинального кадра
	/// 6 SEI - дополнительная информация
	/// 7 SPS - Последовательность с задержкой
	/// 8 PPS - изображение с задержкой
	/// 9 AUD - разделитель блоков
	/// 10 индикация композиции последовательности
	/// 11 индикация композиции потока
	/// 12 заполнитель
	/// 13-23 Зарезервированы
	/// 24-31 Не используются
	/// 24 - STAP-A
	/// 25 - STAP-B
	/// 28 - FU-A
	/// 29 - FU-B
	/// 30/31 - Не специфицировано
	/// </summary>
	protected int GetNalUnitType(byte[] b, int offset)
	{
		return ((b[offset]) & 0x1F);
	}

	private void SetFullParamSet()
	{
		byte[] buffer = new byte[fullSPS.Length + fullPPS.Length];
		Buffer.BlockCopy(fullSPS, 0, buffer, 0, fullSPS.Length);
		Buffer.BlockCopy(fullPPS, 0, buffer, fullSPS.Length, fullPPS.Length);
		if (paramSetParser.ParseParameterSets(buffer) == 0)
		{
			SpecInitData = buffer;
			_frameBuffer.SpecInitData = SpecInitData;
			sliceHeaderReader.ParseParameterSets(SpecInitData);
		}
	}

	protected RawH264IFrame ProcessIFromPIFrame(RawH264IFrame i)
	{
		FrameCount = 0;
		i.SpecInitData = this.SpecInitData;
		return i;
	}

	protected RawH264PFrame CountPFrame(RawH264PFrame pFrame)
	{
		FrameCount++;
		if (FrameCount > CameraSettings.MaxGovSize)
		{
			throw new System.ApplicationException("Слишком большой размер GOV (более " +
				CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
		}
		return pFrame;
	}

	private int fieldOffset = 0;
	private bool sliceTypeBool = false;
	private int sliceInfo;
	private int lastSliceInfo;
}
