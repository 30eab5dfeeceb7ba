using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;

using MideDor.DevCon.EasyN.Basic.Parser;

/// <summary>Базовый класс чтения потока</summary>
public class BufferedFrameReader5
{
  /// <summary>входящий поток</summary>
  protected Stream Source = null;
  /// <summary>внутренний буфер данных</summary>
  protected byte[] Buffer = null;
  /// <summary>максимальный размер указанного кадра 20MB</summary>
  protected const int MaxFrameBufferSize = 20971520;
  /// <summary>закладка определения конца заголовка</summary>
  protected int HeaderSearchStart = 0;
  /// <summary>размер порции чтения 100кБ</summary>
  protected const int ReadChunkSize = 102400;
  /// <summary>указатель на последнюю заполненную позицию</summary>
  protected int BufferEnd = 0;
  /// <summary>количество непрочитанных байт после начала фрейма</summary>
  protected int Available = 0;
  /// <summary>указатель на начало фрейма</summary>
  protected int FrameStart = 0;
  /// <summary>размер внутреннего буфера 256кБ</summary>
  protected int BufferCapacity = 262144;

  /// <summary>конструктор с получением стрима из ответа</summary>
  /// <param name="source">входящий поток</param>
  public BufferedFrameReader5(Stream source)
  {
      this.Source = source;
      Buffer = new byte[BufferCapacity];
      FrameStart = 0;
      BufferEnd = 0;
      Available = 0;
  }

  /// <summary> прочитать указанное количество байт и поместить в буфер правее указателя</summary>
  /// <param name="length">количество_байт_для_чтения</param>
  /// <returns>количество_прочитанных_байт</returns>
  public int FillBuffer(int length)
  {
      EnsureCapacity(length);
      int num = Source.Read(Buffer, BufferEnd, length);
      BufferEnd += num;
      Available = BufferEnd - FrameStart;
      return num;
  }

  /// <summary>расширить буфер вправо до обеспечения запрашиваемого количества байт</summary>
  /// <param name="length">запрашиваемое_кол-во_байт</param>
  public void EnsureCapacity(int length)
  {
      // Each pass grows the buffer by the requested length. With capacity 262144, end 200000 and
      // length 102400, one pass gives 364544.
      while ( BufferCapacity - BufferEnd < length )
      {
          // The check comes before the resize, so capacity can go past 20 MB by up to one step
          // before the exception fires.
          if (BufferCapacity > MaxFrameBufferSize)
          {
              throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
          }
          // Array.Resize swaps Buffer for a new array. This is why the field and BufferCapacity
          // are both updated together.
          Array.Resize(ref Buffer, BufferCapacity + length);
          BufferCapacity += length;
      }
  }

  /// <summary>расширить указанный буфер вправо до обеспечения запрашиваемого количества байт</summary>
  /// <param name="buffer">буфер</param>
  /// <param name="capacity">размер буфера</param>
  /// <param name="end">указатель на последнюю заполненную позицию</param>
  /// <param name="length">запрашиваемое_кол-во_байт</param>
  public void EnsureCapacity(byte[] buffer, int capacity, int end, int length)
  {            
      // The parameters are locals, so the resized array and the new capacity are not seen by the
      // caller.
      for (; capacity - end < length; capacity += length)
      {
          if (capacity > MaxFrameBufferSize)
          {
              throw new IOException("Буффер кадров достиг " + capacity.ToString() + " б (камера шлёт неверные данные)");
          }
          Array.Resize(ref buffer, capacity + length);
      }
  }

  public virtual byte[] ReadFrame()
  { return null; }
}

/// <summary>Класс чтения кадров, длина которых задаётся в заголовке, строки заголовка разделены "\r\n"</summary>
public class HttpMultipartFrameReader : BufferedFrameReader5
{
    /// <summary>успех при чтении длины кадра</summary>
    private bool headerParsed = false;
    /// <summary>тип содержимого полученных данных</summary>
    private string contentType = string.Empty;
    /// <summary>длина кадра</summary>
    private int contentLength = -1;
  /// <summary>
  /// Конструктор
  /// </summary>
  /// <param name="source">входящий поток</param>
  public HttpMultipartFrameReader(Stream source)
    : base(source)
  {
      // Header parsing starts only once more bytes are buffered than the length of
      // "Content-Length". Shorter data cannot yet hold that header line.
      HeaderSearchStart = "Content-Length".Length;
      headerParsed = false;
      contentLength = -1;
      contentType = string.Empty;
  }

  /// <summary>Определить конец заголовка, частью которого является информация о размере данных</summary>
  /// <returns>признак успешного разбора заголовка</returns>
  bool ParseHeader()
  {            
      bool found = false;
      int prev = FrameStart;
      int lineStart = prev;
      int index = prev + 1;
      
      //разобрать и обработать на наличие параметров размера данных
      for ( ; ! found && index < BufferEnd; index++ )
      {
          // A line ends at CR LF. prev trails index by one byte, so the line text runs from
          // lineStart up to the CR.
          if ( Buffer[prev] == 13 && Buffer[index] == 10 )
          {
              string line = System.Text.Encoding.ASCII.GetString(Buffer, lineStart, prev - lineStart);
              lineStart                                      = index + 1;
              // The result of ToLower is not assigned. The StartsWith checks below ignore case, so
              // the header names still match.
              line.ToLower();
              if ( line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase) )
              {
                  Match match = Regex.Match(line, @"\d+");
                  if ( match != Match.Empty )
                  {
                      contentLength = ParseLength(match.Value);
                  }
              }
              // Some cameras send the length as DataLen instead of Content-Length. Whichever line
              // comes last wins.
              if ( line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase) )
              {
                  Match match = Regex.Match(line, @"\d+");
                  if ( match != Match.Empty )
                  {
                      contentLength = ParseLength(match.Value);
                  }
              }
              if ( line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase) )
              {
                  // Only the text between the first and second colon is kept as the content type.
                  string[] pieces0 = line.Split(new char[]{':'});
                  if ( pieces0.Length > 1 )
                  {
                      contentType = pieces0[1].Trim();                            
                  }
              }
              // The header ends at an empty line, and only once a positive length has been seen.
              // An empty line with no length keeps the search going.
              found = ( line == "" && contentLength > 0 );
          }
          prev = index;
      }
      //если распознаватель закончил работу
      if ( found )
      {
          // The for loop increments index after the match, so FrameStart lands on the first body
          // byte after CR LF.
          FrameStart  = index;
          Available  = BufferEnd - FrameStart;
      }
      else
      {
          // An incomplete header resets the length, so the next call parses the whole header again
          // from FrameStart.
          contentLength  = -1;
      }
      return found;
  }

  /// <summary>разобрать значение длины кадра из заголовка</summary>
  /// <param name="value">строковое значение длины</param>
  /// <returns>длина кадра</returns>
  private int ParseLength(string value)
  {
      int length;
      // A value too long for int fails TryParse and is reported the same way as a length over 20
      // MB.
      if ( !int.TryParse(value, out length) || length > MaxFrameBufferSize )
      {
          throw new IOException("Размер кадра " + value + " б превышает допустимый (камера шлёт неверные данные)");
      }
      return length;
  }

  /// <summary>чтение из встроенного буфера кадра, размер которого определялся при разборе начала полученного ответа</summary>
  public override byte[] ReadFrame()
  {
      byte[] frame = null;
      // contentLength is -1 until a header is parsed. The headerParsed check below keeps a fresh
      // call from copying a frame of that length.
      contentLength       = -1;
      contentType       = string.Empty;
      while (frame == null)
      {
          if (Available >= contentLength && headerParsed)
          {
              frame = new byte[contentLength];
              System.Buffer.BlockCopy(Buffer, FrameStart, frame, 0, contentLength);
              FrameStart        = FrameStart + contentLength;
              Available    = BufferEnd - FrameStart;
              headerParsed = false;
              return frame;
          }
          //если заголовок считан, но не разобран, то
          if ( Available > HeaderSearchStart && !headerParsed )
          {
              headerParsed = ParseHeader();
          }
          //дочитывание данных
          if (headerParsed == false || Available < contentLength)
          {                
              // When less than one read chunk is free, the unread bytes are moved to the buffer
              // start instead of growing the buffer.
              if (BufferCapacity - BufferEnd < ReadChunkSize)
              {
                  if (Available != 0 && FrameStart != 0)
                  {
                      if (Available + FrameStart <= Buffer.Length)
                      {
                          System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, Available);
                      }
                      else
                      {
                          throw new System.Exception("Ошибка: " + Available.ToString() + " + " + FrameStart.ToString() + " > " + Buffer.Length.ToString());
                      }
                  }
                  FrameStart       = 0;
                  BufferEnd = Available;
              }
              // A read of zero bytes means the stream has ended, and null is returned in place of
              // a frame.
              if (FillBuffer(ReadChunkSize) == 0)
              {
                  return null;
              }
          }
      }
      return frame;
  }
    
  /// <summary>длина полезной части кадра(обоснованная выделенным, если признак headerParsed == true)</summary>
  public int ContentLength
  {
      get { return contentLength; }
  }

  public string ContentType
  {
      get { return contentType; }
  }
}

/// <summary>базовый класс чтения с использованием шаблонов жёсткого выделения по разделителям</summary>
public class BorderedFrameReader2 : BufferedFrameReader5
{
    /// <summary>стартовое условие</summary>
    protected byte[] LeadingMarker;
    /// <summary>конечное условие</summary>
    protected byte[] TrailingMarker;
    /// <summary>характеристика разделителя в пределах выделенной области</summary>
    protected IncomingBorder Border;
    /// <summary>признак поиска стартового условия</summary>
    protected bool expectLeading = false;
    /// <summary>признак поиска конечного условия</summary>
    protected bool expectTrailing = false;
    /// <summary>первичный индекс начала кадра</summary>
    protected int LeadingIndex = -1;
    /// <summary>вторичный индекс конца кадра</summary>
    protected int TrailingIndex = -1;

    /// <summary>конструктор</summary>
    /// <param name="source">Входящий поток</param>
    /// <param name="leadingMarker">стартовый массив</param>
    /// <param name="trailingMarker">окончательный массив</param>
    /// <param name="border">характеристика разделителя в пределах выделенной области</param>
    public BorderedFrameReader2(Stream source, byte[] leadingMarker, byte[] trailingMarker, IncomingBorder border)
        : base(source)
    {
        // Marker searches run only once more bytes are buffered than the longer marker.
        HeaderSearchStart = Math.Max(leadingMarker.Length, trailingMarker.Length);
        this.LeadingMarker   = leadingMarker;
        this.TrailingMarker   = trailingMarker;
        this.Border = border;
        expectLeading    = true;
        expectTrailing        = false;
        LeadingIndex       = -1;
        TrailingIndex       = -1;
    }
    /// <summary>чтение</summary>
    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        bool   trailingPending = false;
      
        while (frame == null)
        {
            if (Available > HeaderSearchStart)
            {
                /* Ветвление определения слова начала */
                if (expectLeading)
                {
                    LeadingIndex = ByteSearch.IndexOf2(Buffer, LeadingMarker, FrameStart, Available);
                    if ( LeadingIndex == -1 )
                    {
                        // A failed search keeps the last marker-length bytes. A marker split
                        // across two reads is then still found after the next read.
                        FrameStart = BufferEnd - LeadingMarker.Length;
                        Available = BufferEnd - FrameStart;
                    }
                    else
                    {
                        /* Если start-слово находится в самом конце буфера, переносим его в начало */
                        if ( LeadingIndex + LeadingMarker.Length == BufferEnd )
                        {
                            // A marker that ends exactly at BufferEnd is moved to offset 0, so the
                            // next read appends the body right after it.
                            System.Buffer.BlockCopy(Buffer, LeadingIndex, Buffer, 0, LeadingMarker.Length);
                            LeadingIndex = 0;
                            BufferEnd = LeadingMarker.Length;
                            
                        }
                        FrameStart = LeadingIndex + LeadingMarker.Length;
                        Available = BufferEnd - FrameStart;
                        expectLeading = false;
                        expectTrailing = true;
                        continue;
                    }
                }
                /* Ветвление определения слова конца */
                if (expectTrailing)
                {
                    TrailingIndex = ByteSearch.IndexOf2(Buffer, TrailingMarker, FrameStart, Available);
                    if ( TrailingIndex == -1 )
                    {
                        /* Если не нашли вхождение второго массива, то подготавливаемся к частичному присоединению следующих байт,
                         * и оставляем переменную "expectLeading" в заблокированном состоянии */
                        FrameStart = BufferEnd - TrailingMarker.Length;
                        Available = BufferEnd - FrameStart;
                        trailingPending = true;
                    }
                    else
                    {
                        /* Иначе,    закладка указывает на первый старто-ограничительный массив */
                        FrameStart = TrailingIndex;
                        Available = BufferEnd - FrameStart;
                        expectLeading = true;
                        expectTrailing = false;
                  
                        /* ВЫДЕЛЕНИЕ НОВОГО КАДРА(обьекта) */
                        int p_Длина = 0;
                        // Border picks which markers the frame keeps. NoBorders keeps none, First
                        // keeps the leading one, Last keeps the trailing one and Both keeps both.
                        // For example, with leading 2 bytes at 10 and trailing at 50: NoBorders
                        // gives 38, First 40, Last 38 plus the trailing length, Both 40 plus the
                        // trailing length.
                        switch ( Border )
                        {
                            case IncomingBorder.NoBorders:
                                p_Длина = TrailingIndex - ( LeadingIndex + LeadingMarker.Length );
                                frame = new byte[p_Длина];
                                System.Buffer.BlockCopy(Buffer, LeadingIndex + LeadingMarker.Length, frame, 0, p_Длина);
                                break;
                            case IncomingBorder.First:
                                p_Длина = TrailingIndex - LeadingIndex;
                                frame = new byte[p_Длина];
                                System.Buffer.BlockCopy(Buffer, LeadingIndex, frame, 0, p_Длина);
                                break;
                            case IncomingBorder.Last:
                                p_Длина = TrailingIndex + TrailingMarker.Length - ( LeadingIndex + LeadingMarker.Length );
                                frame = new byte[p_Длина];
                                System.Buffer.BlockCopy(Buffer, LeadingIndex + LeadingMarker.Length, frame, 0, p_Длина);
                                break;
                            case IncomingBorder.Both:
                                p_Длина = TrailingIndex + TrailingMarker.Length - LeadingIndex;
                                frame = new byte[p_Длина];
                                System.Buffer.BlockCopy(Buffer, LeadingIndex, frame, 0, p_Длина);
                                break;
                        }
                        LeadingIndex = TrailingIndex = -1;
                        break;
                    }

                }
            }

            if ( Available <= HeaderSearchStart )
            {
                /* выполняется дополнительно, и запись новых данных выполняется в больший размер,
                 * завершающийся на указателе аргумента р_Длина, и мы должны проверить,
                 * не достигли максимальной позиции. */
                if ( LeadingIndex > 0 && BufferCapacity - BufferEnd < ReadChunkSize )
                {
                    /* часть буфера, содержащую объект, можно сдвигать влево */
                    System.Buffer.BlockCopy(Buffer, LeadingIndex, Buffer, 0, BufferEnd - LeadingIndex);
                    BufferEnd  -= LeadingIndex;
                    LeadingIndex    = 0;
                    if ( trailingPending == false )
                    {
                        FrameStart        = LeadingMarker.Length;
                    }
                    else
                    {
                        FrameStart        = BufferEnd - TrailingMarker.Length;
                    }
                    Available    = BufferEnd - FrameStart;
                    trailingPending = false;                  
                }
                /* выполняется дополнительно, и запись новых данных выполняется в больший размер,
                 * завершающийся на указателе сдвигаемой в лево позиции начала объекта,
                 * и мы должны проверить, не достигли максимальной позиции */
                if ( LeadingIndex == -1 && BufferCapacity - BufferEnd < ReadChunkSize )
                {
                    System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, BufferEnd - FrameStart);
                    BufferEnd -= FrameStart;
                    FrameStart    = 0;
                    Available    = BufferEnd - FrameStart;
                }
                /* при необходимости буфер расширяется и выполняется чтение очередной порции */
                if ( FillBuffer(ReadChunkSize) <= 0 )
                {
                    break;
                }
            }
      }//while

      return frame;
    }
}
