/*
 * Both readers split a byte stream into frames inside the buffer inherited from
 * FrameBufferReader3, moving FrameStart and FrameLength over it and calling ReadIntoBuffer when
 * the unread part is too short. HeaderedBodyReader reads CRLF-terminated header lines up to a
 * blank line, takes the body length from a Content-Length or DataLen line, then copies exactly
 * that many bytes. BorderedFrameReader4 instead looks for a start marker and then an end marker
 * and returns the bytes between them, with or without the markers as the IncomingBorder value
 * chooses. Search state lives in fields, so an incomplete frame is resumed after more data is
 * read, and TakeFrame returns null when a read brings no more bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using MideDor.DevCon.ZalraRex.Basic.Parser;

/// <summary>
/// Класс HTTP Input Messasge 
/// </summary>
public class HeaderedBodyReader : FrameBufferReader3
{

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="sourceStream">Стрим</param>
    public HeaderedBodyReader(System.IO.Stream sourceStream)
        : base(sourceStream) 
    { 
        // Header parsing is tried only once more than this many bytes (14, the length of
        // "Content-Length") are unread.
        ReadOffset = "Content-Length".Length;
        headerParsed = false;
        // -1 means no body length is known yet.
        contentLength = -1;
        contentType = string.Empty;

    }


    /// <summary>
    /// Приватный метод
    /// </summary>
    private bool ExtractContentLength()
    {
        // Becomes true only when a blank line ends the header block and a positive length was
        // found before it; it also stops the loop.
        bool result = false;

        // curIndex trails i by one, so a CR at curIndex followed by an LF at i ends a line that
        // began at beginIndex.
        int curIndex = this.FrameStart;
        int beginIndex = curIndex;

        int i = 0;
        for (i = curIndex + 1; (result == false) && (i < BufferEnd); i++)
        {
            if (Buffer[curIndex] == 13 && Buffer[i] == 10)
            {
                // The row excludes the CR; for the blank line beginIndex equals curIndex and the
                // row is empty.
                string strRow = System.Text.Encoding.ASCII.GetString(Buffer, beginIndex, curIndex - beginIndex);
                beginIndex = i + 1;
                strRow.ToLower();
                // это все, что нам нужно
                if (strRow.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first run of digits counts, e.g. "Content-Length: 5120" gives 5120;
                    // a line with no digits leaves the length as it was.
                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(strRow, @"\d+");
                    if (m != System.Text.RegularExpressions.Match.Empty)
                    {
                        contentLength = int.Parse(m.Value);
                    }
                }

                // DataLen lines set the same length, so whichever of the two comes last wins.
                if (strRow.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(strRow, @"\d+");
                    if (m != System.Text.RegularExpressions.Match.Empty)
                    {
                        contentLength = int.Parse(m.Value);
                    }
                }
                if (strRow.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the text between the first and second colon is kept, trimmed.
                    string[] vect = strRow.Split(':');
                    if (vect.Length > 1)
                    {
                        contentType = vect[1].Trim();
                    }
                }
                
                // A blank line before any positive length does not finish the header, so scanning
                // goes on.
                result = strRow == "" && contentLength > 0;
                
            }
            curIndex = i;
        }

        // The for loop has already stepped i past the blank line's LF, so i is the first body
        // byte: for "Content-Length: 5\r\n\r\nhello" from index 0, that LF is at 20 and FrameStart
        // becomes 21.
        if (result)
        {
            this.FrameStart = i;
            this.FrameLength = BufferEnd - this.FrameStart;
        }
        else
        {
            // FrameStart stays put, so the next attempt reparses the header from its first line
            // once more bytes arrive.
            contentLength = -1;
        }
        return result;
    }

    /// <summary>
    /// Получить пакет
    /// </summary>
    public override byte[] TakeFrame()
    {
        byte[] result = null;
        // Cleared on each call so ContentLength and ContentType refer to the frame this call
        // parses.
        contentLength = -1;
        contentType = string.Empty;
        while (result == null)
        {



            // The body is copied only after its header is parsed and at least contentLength bytes
            // follow it.
            if (this.FrameLength >= contentLength && (headerParsed))
            {
                result = new byte[contentLength];
                System.Buffer.BlockCopy(Buffer, this.FrameStart, result, 0, contentLength);

                // Bytes after the body stay buffered as the start of the next frame's header.
                this.FrameStart = this.FrameStart + contentLength;
                this.FrameLength = BufferEnd - this.FrameStart;

                // Clearing the flag makes the next call parse a fresh header.
                headerParsed = false;
                return result;
            }

            if (this.FrameLength > ReadOffset && !headerParsed)
            {
                headerParsed = ExtractContentLength();
            }

            if (headerParsed == false || this.FrameLength < contentLength)
            {
                // When less than DefaultChunkSize bytes of room remain past BufferEnd, unread
                // bytes are moved to index 0 first, e.g. FrameStart 900 and FrameLength 100 become
                // bytes 0 to 99 with BufferEnd 100.
                if ((InitialBufferSize - BufferEnd < DefaultChunkSize))
                {
                    if (this.FrameLength != 0 && this.FrameStart != 0)
                    {
                        // The move throws if the unread range would run past the buffer end.
                        if (this.FrameLength + this.FrameStart <= Buffer.Length)
                            System.Buffer.BlockCopy(Buffer, this.FrameStart, Buffer, 0, this.FrameLength);
                        else
                            throw new Exception("Ошибка: " + this.FrameLength.ToString() + " + " + this.FrameStart.ToString() + " > " + (Buffer.Length).ToString());
                    }
                    this.FrameStart = 0;
                    BufferEnd = this.FrameLength;
                }


                // A zero-byte read ends the call with null even if a partial frame is still
                // buffered.
                if (ReadIntoBuffer(DefaultChunkSize) == 0)
                    return null;
            }
        }
        return result;
    }

    /// <summary>
    /// Размер пакета
    /// </summary>
    public int ContentLength
    {
        // Length of the frame last parsed, or -1 before a header is parsed in the current call.
        get { return contentLength; }
    }

    /// <summary>
    /// Тип пакета
    /// </summary>
    public string ContentType
    {
        // Content-Type text from the last parsed header, or an empty string when none was seen.
        get { return contentType; }
    }


    #region members
    
    /// <summary>
    /// Контент детектед
    /// </summary>
    private bool headerParsed;

    /// <summary>
    /// Тип контента
    /// </summary>
    private string contentType;

    /// <summary>
    /// Контент ленгт
    /// </summary>
    private int contentLength;

    #endregion

}

/// <summary>
/// Класс Гамма HTTP Input Messasge 
/// </summary>
public class BorderedFrameReader4 : FrameBufferReader3
{
    /// <summary>
    /// заголовок
    /// </summary>
    protected byte[] startMarker;
    /// <summary>
    /// рамка
    /// </summary>
    protected byte[] endMarker;
    /// <summary>
    /// входящая граница
    /// </summary>
    protected IncomingBorder border;
    /// <summary>
    /// границы
    /// </summary>
    protected bool searchingStart;
    /// <summary>
    /// поиск конца
    /// </summary>
    protected bool searchingEnd;
    /// <summary>
    /// индекс 1
    /// </summary>
    protected int startIndex;
    /// <summary>
    /// индекс 2
    /// </summary>
    protected int endIndex;


    /// <summary>
    /// Конструктор
    /// </summary>
    public BorderedFrameReader4(System.IO.Stream  sourceStream, byte[] defBorder, byte[] endBorder, IncomingBorder Borders)
        : base(sourceStream)
    {
        // No search runs until more bytes than the longer marker are unread, so a whole marker
        // fits in the searched window.
        ReadOffset = Math.Max(defBorder.Length, endBorder.Length);
        this.startMarker = defBorder;
        this.endMarker = endBorder;
        this.border = Borders;
        // Reading begins in the start-search state; -1 in the indexes means no marker position is
        // held.
        searchingStart = true;
        searchingEnd = false;
        startIndex = -1;
        endIndex = -1;
    }

    /// <summary>
    /// Получение пакета
    /// </summary>
    public override byte[] TakeFrame()
    {

        byte[] result = null;
        bool end = false;

        while (result == null)
        {

            //считываем границу начала
            if (this.FrameLength > ReadOffset)
            {

                if (searchingStart)
                {

                    startIndex = ByteSearch.IndexOf(Buffer, startMarker, FrameStart, FrameLength);
                    if (startIndex == -1)
                    {
                        // Without a start marker all but the last startMarker.Length bytes leave
                        // the window, so a marker split between two reads is still found.
                        this.FrameStart = BufferEnd - startMarker.Length;
                        this.FrameLength = BufferEnd - this.FrameStart;
                    }
                    else
                    {


                        // A start marker ending exactly at BufferEnd is moved to index 0 so the
                        // frame after it is built from the buffer start.
                        if (startIndex + startMarker.Length == BufferEnd)
                        {
                            System.Buffer.BlockCopy(Buffer, startIndex, Buffer, 0, startMarker.Length);
                            startIndex = 0;
                            BufferEnd = startMarker.Length;
                        }

                        this.FrameStart = startIndex + startMarker.Length;
                        this.FrameLength = BufferEnd - this.FrameStart;
                        searchingStart = false;
                        searchingEnd = true;
                        // Goes straight on to the end search if enough bytes follow the start
                        // marker.
                        continue;
                    }

                }

                if (searchingEnd)
                {
                    endIndex = ByteSearch.IndexOf(Buffer, endMarker, FrameStart, FrameLength);
                    if (endIndex == -1)
                    {//не нашли 
                        // As with the start search, the last endMarker.Length bytes are kept, and
                        // end records that this search failed.
                        this.FrameStart = BufferEnd - endMarker.Length;
                        this.FrameLength = BufferEnd - this.FrameStart;
                        end = true;
                    }
                    else
                    {
                        //индекс начала= конец картинки, установим указатели на конец 
                        this.FrameStart = endIndex;
                        // FrameStart stays on the end marker, so the next start search begins
                        // there and an end marker that also opens the next frame is not skipped.
                        this.FrameLength = BufferEnd - this.FrameStart;
                        searchingStart = true;
                        searchingEnd = false;
                        //построим результат
                        int resultsize=0;
                        IncomingBorder Borders = border;

                        // With start marker "[[", end marker "]]" and "[[abc]]" at index 0
                        // (endIndex 5): NoBorders gives 3 bytes "abc", First 5 bytes "[[abc", Last
                        // 5 bytes "abc]]", Both all 7 bytes.
                        switch (Borders)
                        {
                            case IncomingBorder.NoBorders:
                                resultsize = endIndex - (startIndex + startMarker.Length);
                                result = new byte[resultsize];
                                System.Buffer.BlockCopy(Buffer, startIndex + startMarker.Length, result, 0, resultsize);
                                break;
                            case IncomingBorder.First:
                                resultsize = endIndex - startIndex;
                                result = new byte[resultsize];
                                System.Buffer.BlockCopy(Buffer, startIndex, result, 0, resultsize);
                                break;
                            case IncomingBorder.Last:
                                resultsize = endIndex + endMarker.Length - (startIndex + startMarker.Length);
                                result = new byte[resultsize];
                                System.Buffer.BlockCopy(Buffer, startIndex + startMarker.Length, result, 0, resultsize);
                                break;
                            case IncomingBorder.Both:
                                resultsize = endIndex + endMarker.Length - startIndex;
                                result = new byte[resultsize];
                                System.Buffer.BlockCopy(Buffer, startIndex, result, 0, resultsize);
                                break;
                            // Any other value leaves result null, and the break below still ends
                            // the loop, so the call returns null.
                            default:
                                break;
                        }
                        startIndex = endIndex = -1;
                        break;
                    }
                }

            }

            // Too few unread bytes to search: make room if needed, then read more.
            if ((this.FrameLength <= ReadOffset))
            {
                // A frame opened past index 0; when room is short its bytes from the start marker
                // on are moved to the buffer start.
                if (startIndex > 0)
                {
                    if (InitialBufferSize - BufferEnd < DefaultChunkSize)// копируем в начало
                    {
                        System.Buffer.BlockCopy(Buffer, startIndex, Buffer, 0, BufferEnd - startIndex);
                        BufferEnd = BufferEnd - startIndex;
                        startIndex = 0;
                        // After a failed end search the search resumes at the kept
                        // endMarker.Length tail; otherwise it starts right after the start marker.
                        if (end)
                            this.FrameStart = BufferEnd - endMarker.Length;
                        else
                            this.FrameStart = startMarker.Length;
                        this.FrameLength = BufferEnd - this.FrameStart;
                        end = false;
                    }
                }

                // No frame is open, so only the unsearched bytes from FrameStart on are moved.
                if (startIndex == -1)
                {
                    if (InitialBufferSize - BufferEnd < DefaultChunkSize)// копируем в начало
                    {
                        System.Buffer.BlockCopy(Buffer, this.FrameStart, Buffer, 0, BufferEnd - this.FrameStart);
                        BufferEnd = BufferEnd - this.FrameStart;
                        this.FrameStart = 0;
                        this.FrameLength = BufferEnd - this.FrameStart;
                    }
                }

                // A read of zero or fewer bytes ends the loop and the call returns null.
                if (ReadIntoBuffer(DefaultChunkSize) <= 0)
                    break;

            }
        }

    return result;


    }
}
