using System;
using System.IO;

public class FrameReader
{
    protected Stream Source; //внутренний поток

    protected byte[] FrameBuffer; //внутренний буфер

    protected const int MaxFrameSize = 20971520; //максимальный объем буфера

    protected int HeaderScanThreshold; //отступ от правого края, после которого осуществляется поиск

    protected const int ReadChunkSize = 102400; //блок (меньше свободного пространства буфера - выполняется действие)

    protected int FilledLength; //оцениваемый конец внутреннего буфера

    protected int Available; //объем непрочитанных данных во внутреннем буфере

    protected int ReadPosition;//начало внутреннего буфера

    protected int BufferSize = 262144; //емкость внутреннего буфера

    public FrameReader(Stream stream)
    {
        //внутренний поток
        Source = stream;

        //внутренний буфер
        FrameBuffer = new byte[BufferSize];

        //живое начало внутреннего буфера
        ReadPosition = 0;

        //оцениваемый конец внутреннего буфера
        FilledLength = 0;

        //объем непрочитанных данных во внутреннем буфере
        Available = 0;
    }

    public int FillBuffer(int count)
    {
        //расширение буфера, если свободного места меньше запрошенного
        EnsureCapacity(count);

        //чтение из потока, размещение со сдвигом от конца области данных
        int bytesRead = Source.Read(
            FrameBuffer, FilledLength, count);


        FilledLength += bytesRead;
        Available = FilledLength -ReadPosition;

        //прочитано байт
        return bytesRead;
    }

    public void EnsureCapacity(int count)
    {
        while (BufferSize - FilledLength < count)
        {
            //буфер кадра (изображения) более 20971520 байт
            if (BufferSize > MaxFrameSize) throw new System.IO.IOException("Буффер кадров достиг " + BufferSize.ToString() + " б (камера шлёт неверные данные)");

            //увеличение размера буфера
            System.Array.Resize(ref FrameBuffer, BufferSize + count);

            //отметка новой емкости буфера
            BufferSize += count;
        }
    }

    public void EnsureCapacity(
        byte[] buffer, ref int capacity, int filled, int required)
    {
        while (capacity - filled < required)
        {
            //буфер кадра (изображения) более 20971520 байт
            if (capacity > MaxFrameSize) throw new System.IO.IOException("Буффер кадров достиг " + capacity.ToString() + " б (камера шлёт неверные данные)");

            //увеличение размера буфера
            System.Array.Resize(ref buffer, capacity + required);

            //отметка новой емкости буфера
            capacity = capacity + required;
        }
    }

    public virtual byte[] ReadFrame()
    {
        return null;
    }
}
