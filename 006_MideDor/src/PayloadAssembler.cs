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
        // Chunks shorter than one full header are dropped whole, unless a pending frame is still
        // waiting for its tail.
        if (b.Length < header.MinRecievedBytes && bytesToDownload <= 0)
        {
            return;
        }

        // Длина входящих данных. Будет изменяться при обработке кусками
        int dataLength = b.Length;
        // позиция искомого сигнатурного значения в исходном массиве
        int pos = ByteSearch.IndexOf2(b.Buffer, header.Signature, b.BeginOffset, b.Length);
        int emptyFr = 0;

        // Every signature found is processed, including one at offset 0.
        while (pos>=0)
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
            // Bytes before a new header complete the pending frame; if they are not enough, the
            // partial frame is thrown away.
            if (bytesToDownload>0)
            {
                AppendToBuffer(new ByteDataChunk(b.Buffer, b.BeginOffset, Math.Min(pos - b.BeginOffset, bytesToDownload)));
                if (bytesToDownload == 0)
                {
                    onPayload(new ByteDataChunk(buffer, 0, usedSpace));
                }
                else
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
            }

            pos += header.HeaderLength;
            dataLength = b.BeginOffset + b.Length - pos;

            // Here dataLength counts the bytes from the payload start to the end of the chunk.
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
            AppendToBuffer(new ByteDataChunk(b.Buffer, b.BeginOffset, Math.Min(b.Length, bytesToDownload)));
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
        // Callers append no more bytes than are still expected, so this does not go below zero.
        bytesToDownload -= b.Length;
    }

    private void ResetBuffer()
    {
        // Only the counters are reset; old bytes stay in the array and get overwritten.
        usedSpace = 0;
        freeSpace = buffer.Length;
    }
}
