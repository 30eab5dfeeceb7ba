using System;
using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;

/// <summary>
/// Класс поиска предопределенной последовательности байт в потоке данных
/// </summary>
public class PayloadAssembler
{
    // buffer
    private byte[] buffer;
    // buffer free space
    private int freeSpace;
    // buffer used space
    private int usedSpace;

    // Поисковый образец
    private readonly CustomHeaderBase header;
    private readonly Action<ByteDataChunk> onPayload;

    private int bytesToDownload;

    public PayloadAssembler(CustomHeaderBase header, Action<ByteDataChunk> onPayload)
    {
        this.header = header;
        this.onPayload = onPayload;
        // Выделяем первоначальный буфер на 1 кадр и 4 к
        buffer = new byte[36 * 1024 + 4 * 1024];
        ResetBuffer();
    }

    public void Push(ByteDataChunk b)
    {
        // Chunks shorter than one full header are dropped whole, so a chunk that only carries the
        // tail of a pending frame is lost when it is that short.
        if (b.Length < header.MinRecievedBytes)
        {
            return;
        }

        // Длина входящих данных. Будет изменяться при обработке кусками
        int dataLength = b.Length;
        // позиция искомого сигнатурного значения в исходном массиве
        int pos = ByteSearch.IndexOf2(b.Buffer, header.Signature, b.BeginOffset, b.Length);
        int emptyFr = 0;

        // A signature at offset 0 stops the loop, because the check is pos > 0 rather than pos >=
        // 0.
        while (pos>0)
        {
            header.Initialize(b.Buffer, pos);
            if (header.PayloadLength < 0)
            {
                // длина полезной нагрузки в заголовке некорректна, отбрасываем данные
                ResetBuffer();
                bytesToDownload = 0;
                ErrorLogger.LogError(string.Format(
                    "Ошибка: некорректная длина полезной нагрузки {0} startPos:{1}",
                    header.PayloadLength, pos));
                return;
            }
            // A new header while a frame is still pending means the rest of that frame never came,
            // so the partial frame is thrown away.
            if (bytesToDownload>0)
            {
                // значит кадр еще ждет
                // Сбросим докачиваемый кадр, но допустим потерю -- кадр не пришел вовремя
                ResetBuffer();
                ErrorLogger.LogError(string.Format(
                    "Ошибка: пакет еще не докачен, но уже пришел следующий startPos:{0} begin:{1} plLength: {2} bytesToDonwload: {3}", 
                    pos, b.BeginOffset, 
                    header.PayloadLength, bytesToDownload));
                bytesToDownload = 0;
            }

            pos += header.HeaderLength;
            dataLength -= header.HeaderLength;

            // Here dataLength counts from the current header onward only when this is the first
            // header in the chunk; later headers get the remainder left by the previous step.
            if (dataLength < header.PayloadLength)
            {
                // требуется доакачка
                bytesToDownload = header.PayloadLength;
                Logger.Log(string.Format("Требуется доакачка {0} байт", header.PayloadLength - dataLength));
                // Обработаем то, что есть
                ResetBuffer();
                ByteDataChunk bi = new ByteDataChunk(b.Buffer, pos, dataLength);
                AppendToBuffer(bi);
                pos += dataLength;
                dataLength -= dataLength;
            }
            else
            {
                // данных хватает
                ByteDataChunk dc = new ByteDataChunk(b.Buffer, pos, header.PayloadLength);
                onPayload(dc);
                dataLength -= header.PayloadLength;
                pos += header.PayloadLength;
                // Counts frames delivered in full from this chunk; any nonzero count blocks the
                // continuation step below.
                emptyFr++;
            }

            b.BeginOffset = pos;
            b.Length = dataLength;
            // Ищем следующее сигнатурное значение
            pos = ByteSearch.IndexOf2(b.Buffer, header.Signature, b.BeginOffset, b.Length);
            if (pos < 0 && b.Length > 0)
            {
                ErrorLogger.LogError("Ошибка #2: заголовков больше нет, но данные есть");
            }
        }

        //здесь кадр может быть полностью докачан в предыдущем нигце
        if (bytesToDownload>0 && emptyFr == 0 && b.Length>0)
        {
            AppendToBuffer(b);
            Logger.Log(string.Format("Докачено {0} байт", b.Length));
            if (bytesToDownload == 0)
            {
                Logger.Log("Кадр с докаченными данными сформирован");
                // The delivered chunk points into the shared buffer, which is overwritten by the
                // next ResetBuffer and append, so the consumer has to copy it before returning.
                ByteDataChunk newFr = new ByteDataChunk(buffer, 0, usedSpace);
                onPayload(newFr);
                return;
            }

            // Data beyond the announced payload length means the frame cannot be rebuilt, so the
            // pending download is abandoned.
            if (header.PayloadLength < usedSpace)
            {
                bytesToDownload = 0;
                ErrorLogger.LogError("Ошибка при заполнении внутренниго бефера: фактический размер пакета превысил длину полезной нагрузки");
            }
        }
    }

    private void AppendToBuffer(ByteDataChunk b)
    {
        // Если свободного места не хватает, увеличиваем буфер
        if (freeSpace < b.Length)
        {
            int alfaSize = b.Length - freeSpace;
            Array.Resize(ref buffer, buffer.Length + alfaSize);
            freeSpace += alfaSize;
        }

        // Заполним буфер
        Buffer.BlockCopy(b.Buffer, b.BeginOffset, buffer, usedSpace, b.Length);
        usedSpace += b.Length;
        freeSpace -= b.Length;
        // Goes negative when more bytes arrive than were still expected, and then the frame is
        // never reported as complete.
        bytesToDownload -= b.Length;
    }

    private void ResetBuffer()
    {
        // Only the counters are reset; old bytes stay in the array and get overwritten.
        usedSpace = 0;
        freeSpace = buffer.Length;
    }
}
