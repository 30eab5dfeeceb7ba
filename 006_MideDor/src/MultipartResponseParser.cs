using System.Text;

using Basic.Data;
using Basic.Parsing.TransportLevel;
using IncomingBorder = Basic.Parsing.TransportLevel.Pattern.IncomingBorder;

/// <summary>
/// Автоматически формирует chunk на основе выделения в потоке тела из multipart http сообщения
/// </summary>
public class MultipartResponseParser : TransportParserBase
{
	/// <summary>
	/// Free space that must remain in the buffer before another receive; when less is free, the
	/// unread data is shifted to the front first.
	/// </summary>
	private const int MinFrameSize = 102400;

	private bool _iBodyReq = false;
	private string _contentType = null;
	
	public override Basic.Parsing.TransportLevel.ParserType ProtocolKind ()
	{
		return ParserType.ChunkOffset;
	}

	/// <summary>
	/// Конструктор
	/// </summary>
	public MultipartResponseParser ():base()
	{
		_iBodyReq = false;
		_contentType = null;
	}
	
	/// <summary>
	/// Выполняет сбор хэдера multipart 
	/// </summary>
	private bool CollectHttpHeader()
	{
		// поиск Content-Type и конца заголовка
		bool res = false;
		int index = _position;
		int i = index + 1;
		// Scans for CR LF pairs; index trails i by one, so each hit is a complete line from
		// _position up to the CR.
		for (; !res && i < _bufferLength; i++)
		{
			if (this._buffer [index] == 0x0D && this._buffer [i] == 0x0A)
			{					
				string header = 
					System.Text.Encoding.ASCII.GetString (_buffer, 
														  _position, 
														  index - _position);					
				// The cursor moves past the LF, so the next header line starts at _position.
				_position = i + 1;
				header.ToLower ();
				// The comparison ignores case, so the discarded ToLower result above has no effect
				// on matching.
				if (header.StartsWith ("content-type", System.StringComparison.OrdinalIgnoreCase))
				{
					// Splitting on every colon keeps only the text before a second colon as the
					// type.
					string[] elements = header.Split (':');
					
					if (elements.Length > 1)
					{
						// The part after the colon is the type, for example "content-type:
						// image/jpeg" gives "image/jpeg".
						_contentType = elements[1].Trim ();
					}
				}
				//поиск конца заголовка
				res = (header == "" &&
				       _contentType != null);
			}
			
			index = i;
		}
		
		if (res)	//заголовок собран целиком, сохраняем смещение тела
		{
			// The loop has already advanced i past the LF, so i - 2 points back at the CR of the
			// empty line. The body search then starts from there.
			_position = i - 2;
			_availableLength = _bufferLength - _position; //доступная длина после смещения
		}
		
		return res;			
	}
	
	/// <summary>
	/// Формирует chunk на основе потока
	/// </summary>
	public ByteDataChunk ReadNextChunk()
	{
        bool endFound = false;
        // Each call starts without a content type, so CollectHttpHeader must read a fresh one
        // before the body is cut out.
        _contentType = null;

		// The loop exits only through the break after an end border is found. Otherwise it keeps
		// receiving, and ends only if Receive throws.
		while (true)
		{
			// если начало тела большого буфера найдено
			if (_availableLength > MinReceiveLeftBytes && _iBodyReq)
			{
				if (BeginBorderSearch)
				{
					_beginBorderIndex = 
						ByteSearchHelper.IndexOfSequence (_buffer, _beginBorder, _position, _availableLength);
				
					if (_beginBorderIndex == -1) //больше данных в большом буфере не осталось
					{
						// No begin border was found, so the last border-length bytes are kept for
						// the next search. This catches a border split across two receives.
						_position = _bufferLength - _beginBorder.Length;
						_availableLength = _bufferLength - _position; //доступная длина после смещения
					}
					else
					{
					    //если результат после поиска в конце буфера (доступно только смещение игнорируемой области)
						if (_beginBorderIndex + _beginBorder.Length == _bufferLength)
						{
							System.Buffer.BlockCopy (_buffer, 
		                         _beginBorderIndex,
		                         _buffer, 
		                         0, 
		                         _beginBorder.Length);
						
							_beginBorderIndex = 0;
							_bufferLength = _beginBorder.Length;
						}
					
						_position = _beginBorderIndex + _beginBorder.Length;
						_availableLength = _bufferLength - _position; //доступная длина после смещения
						BeginBorderSearch = false;
						DataSearchBorder = true; //информация в большом буфере - временная область, нужно будет найти границу
						continue;
					}
				}
					
				if (DataSearchBorder) //граница области с данными найдена в обычном буфере
				{
					//поиск конца тела (в обычном буфере) до посылки заголовков следующей части
					_endBorderIndex = 
						ByteSearchHelper.IndexOfSequence (_buffer, _endBorder, _position, _availableLength);
						
					if (_endBorderIndex == -1) //пока файл не весь пришел
					{
						// The end border may be split across two receives, so the next search
						// starts border-length bytes before the data end.
						_position = _bufferLength - _endBorder.Length;
						_availableLength = _bufferLength - _position; //доступная длина после смещения
						endFound = true;
					}
					else
					{
						// The cursor stays on the end border, so the next part's begin-border
						// search can match that same border.
						_position = _endBorderIndex;
						_availableLength = _bufferLength - _position; //доступная длина после смещения
						BeginBorderSearch = true;	// позиция тела (в большом буфере) найдена полностью
						DataSearchBorder = false; //информация в обычном буфере - конец области
			
						//вычисляем смещение и длину чанка в зависимости от типа границы
						switch (_incomingBorder)	
						{
							// Each case decides whether the begin and end borders belong to the
							// chunk. For example, with begin at 10, a border length of 4 and end
							// at 100, None gives offset 14 and length 86.
							case IncomingBorder.None:
								
								_chunk.BeginOffset = _beginBorderIndex + _beginBorder.Length; //смещение от начала обычно рассмотренного буфера
								_chunk.Length = _endBorderIndex - 
									(_beginBorderIndex + _beginBorder.Length); //размер тела
								
								break;
							
							case IncomingBorder.Incoming: //входящая в тело область захвачена полностью
							
								_chunk.BeginOffset = _beginBorderIndex; //смещение от начала обычно рассмотренного буфера
								_chunk.Length = _endBorderIndex - _beginBorderIndex; //размер тела
								
								break;
								
							case IncomingBorder.Intersection: //входящая в тело область захвачена частично
							
								_chunk.BeginOffset = _beginBorderIndex + _beginBorder.Length; //смещение от начала обычно рассмотренного буфера
								_chunk.Length = (_endBorderIndex + _endBorder.Length)
									- (_beginBorderIndex + _beginBorder.Length); //размер тела
								
								break;
								
							case IncomingBorder.NextHeader:	//следующий заголовок захвачен		 
							
								_chunk.BeginOffset = _beginBorderIndex; //смещение от начала обычно рассмотренного буфера
								_chunk.Length = 
									(_endBorderIndex + _endBorder.Length) - _beginBorderIndex;		//размер тела
								
								break;
						}
						
						//заполняем промежуточные поля
						_beginBorderIndex = _endBorderIndex = -1;
						// After the break, the next call must collect a new part header before any
						// body search.
						_iBodyReq = false;
						break;							
					}
				}
			}
			
			//если с начала последней считанной области было достаточно данных, а явно искомой границы (большой или обычный буфер) все еще не нашлось
			if (_availableLength > MinReceiveLeftBytes && !_iBodyReq)
			{
				_iBodyReq = CollectHttpHeader();					
			}
			
			if (_availableLength > MinReceiveLeftBytes)
			{
				if (_iBodyReq)
				{
					continue;
				}
			}
			
			// A begin border is in view but the buffer is short on space, so everything from the
			// border onward is moved to offset 0. Offsets stored in the chunk refer to this
			// shifted layout.
			if ((_beginBorderIndex > 0) &&
			    (_bufferSize - _bufferLength < MinFrameSize)) //если нет свободного места в обычном буфере
			{
				// сдвигаем оставшиеся данные в начало обычного буфера
				System.Buffer.BlockCopy (_buffer, 
				                         _beginBorderIndex,
				                         _buffer, 
				                         0, 
				                         _bufferLength - _beginBorderIndex);
				_bufferLength -= _beginBorderIndex;
				_beginBorderIndex = 0;
				
				if (endFound) //если сбор данных - установить смещения начала равным длине потоковой области
					_position = _bufferLength - _endBorder.Length;
				else
					//если сбор заголовка - установить смещения начала равным длине выделенной постоянной части
					_position = _beginBorder.Length;
				
				_availableLength = _bufferLength - _position; //доступная длина после смещения
				endFound = false;
			}
			
			// No begin border is known, so only the unread tail from _position needs to be kept.
			if ((_beginBorderIndex == -1) &&
			    (_bufferSize - _bufferLength < MinFrameSize)) //если нет свободного места в большом буфере
			{
				// сдвигаем оставшиеся данные в начало большого буфера
				System.Buffer.BlockCopy (_buffer, 
				                         _position,
				                         _buffer, 
				                         0, 
				                         _bufferLength - _position);
				_bufferLength -= _position;
				_position = 0;									//смещения не изменяются
				_availableLength = _bufferLength - _position;		//доступная длина после смещения
			}
		
			//получаем данные
			base.Receive(MinFrameSize);
		}
		
		//возвращаем выделенную пачку данных
		return _chunk;
	}
	
	public string ContentType {
		get { return _contentType; }
	}
}
