using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Sockets;

using System.Runtime.Serialization.Json;

/*
Нужно прочитать весь хэдер и выделить поле ContentLength, основное тело будет состоять из данных по длине
*/

public class ContentLengthReader: StreamFrameBuffer
{
    private bool headerParsed;
    private string contentType; /// <summary>Тип контента</summary>
    private int contentLength; /// <summary>Оставшаяся длина текущего тела без заголовка контента</summary>

    /// <summary>
    /// Конструктор класса для чтения данных из потока
    /// Можно присваивать StreamFrameBuffer ссылка = new ContentLengthReader(поток_чтения);
    /// </summary>
    /// <param name="stream">Ссылка на созданный с сокета поток stream, для широковещ. может быть null</param>
    public ContentLengthReader(Stream stream):base(stream)
    {
        // Поиск не зависит от регистра
        MinHeaderBytes = "Content-Length".Length;
        headerParsed = false;
        // -1 чтобы был, поток без лишних тормозов
        contentLength = -1;
        contentType = String.Empty;
    }
    /// <summary>Найти длину контента в заг.</summary>
    private bool FindContentLength()
    {
        bool found = false;
        int scanPosition = ReadPosition,lineStart = scanPosition;
        while(!found && scanPosition < BytesFilled)
        {
            // LF - в StatusLine он такой, в контенте пары?
            if(FrameBuffer[scanPosition] == 0xA)
            {
                // Найдена паря строк (ContentQuantity Boyd)
                string line = Encoding.ASCII.GetString(FrameBuffer, lineStart, scanPosition-lineStart);
                lineStart = scanPosition+1;
                line.ToLower();
                if(line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    Match match = Regex.Match(line, "\\d+");
                    if(match != Match.Empty)
                    {
                        contentLength = int.Parse(match.Value);
                    }
                }
                // Для sunapi
                if(line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match match = Regex.Match(line, "\\d+");
                    if(match != Match.Empty)
                    {
                        contentLength = int.Parse(match.Value);
                    }
                }
                if(line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = line.Split(new char[] {':'});
                    if(parts.Length > 1)
                    {
                        contentType = parts[1].Trim();   
                    }
                }
                found = line == "\r" && contentLength > 0;
            }
            scanPosition++;
        }
        if(found)
        {
            ReadPosition = scanPosition; // Сдвинули указатель чтения
            AvailableBytes = BytesFilled - ReadPosition;
        }
        return found;
    }
    /// <summary>
    /// Получить следующие данные из потока, заголовок отлетает сам
    /// Возвращает null если поток закончился
    /// </summary>
    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        // Сброс, обязательно
        contentLength = -1;
        contentType = String.Empty;
        while(frame == null)
        {
            if(AvailableBytes >= contentLength && headerParsed)
            {
                frame = new byte[contentLength];
                Buffer.BlockCopy(FrameBuffer,ReadPosition,frame,0, contentLength);
                ReadPosition += contentLength;
                AvailableBytes = BytesFilled - ReadPosition;
                headerParsed = false;
                return frame;
            }
            else
            {
                if(AvailableBytes > MinHeaderBytes && !headerParsed)
                {
                    headerParsed = FindContentLength();
                    // Может быть что содержимое заполнено но указатель указывает на не законченные данные
                }
                // Если часть тела буфера (заг-к и начало дан), или часть ожидаемых данных уже прочитаны - зачем ждать 200 мс, всё равно в ответе будет то, что надо. Это при условии, что нет структур, которые можно обработать достаточно последовательно, т.е. при вызове конструктора при накоплении и обработке в цикле
                if(!headerParsed || AvailableBytes < contentLength)
                {
                    if(Capacity - BytesFilled < ReadChunkSize)
                    {
                        if(AvailableBytes != 0 && ReadPosition != 0)
                        {
                            if(AvailableBytes+ReadPosition <= FrameBuffer.Length)
                            {
                                Buffer.BlockCopy(FrameBuffer, ReadPosition, FrameBuffer, 0, AvailableBytes);
                            }
                            else
                            {
                                throw new Exception("Ошибка: " + AvailableBytes.ToString() + " + " + ReadPosition.ToString() + " > " + FrameBuffer.Length.ToString());    
                            }
                        }
                        ReadPosition = 0;
                        BytesFilled = AvailableBytes;
                    }
                    if(FillBuffer(ReadChunkSize) == 0)
                    {
                        // Таймаут или поток прерван
                        return null; // Выходим из цикла
                    }
                }
            }
        }
        return frame;
    }
    public int ContentLength
    {
        get
        {
            return contentLength;
        }
    }
    public string ContentType
    {
        get
        {
            return contentType;
        }
    }
}
