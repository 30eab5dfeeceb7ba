using System;
using System.Collections.Generic;

/// <summary>
/// Обработчик rtp m сообщения
/// </summary>
public class FrameAccumulator2
{
    /// максимально возможное количество данных в кадре - для MideDor
    private const long MaxFrameSize = 40 * 1024 * 1024;
    /// размер данных кадра - для MideDor
    private long _currentFrameSize;
    /// контейнер кадра - для MideDor
    private List<byte[]> _packets = new List<byte[]>();   

    #region --//-- MIDEDOR --//--        

    /// Конструктор
    public FrameAccumulator2() { }

    /// <summary>
    /// Очит кадра - для MideDor
    /// </summary>
    public void Reset()
    {
        _packets.Clear();
        _currentFrameSize = 0;
    }

    /// <summary>
    /// Накопление пакетов кадра
    /// </summary>
    /// <returns>Полный кадр</returns>
    public byte[] Append(byte[] data, bool marker)
    {
        if (data == null)
            return null;

        _packets.Add(data);
        _currentFrameSize += data.Length;

        if (marker)
        {
            byte[] finalFrame = new byte[_currentFrameSize];
            int offset = 0;
            for (int i = 0; i < _packets.Count; i++)
            {
                byte[] packet = _packets[i];
                Buffer.BlockCopy(packet, 0, finalFrame, offset, packet.Length);
                offset += packet.Length;
            }

            Reset();

            return finalFrame;
        }
        else
        {
            // Once more than 40 MiB has built up without a marker, the partial frame is dropped so
            // that memory cannot grow without limit.
            if (_currentFrameSize > MaxFrameSize) // если данные не полные, а размер больше 

                Reset();

            return null;
        }
    }

    
    /// <summary>
    /// Разделение кадра на 2 по стоп-коду 
    /// </summary>
    public static List<byte[]> SplitAtMarkerByte(byte[] pack, byte[] mask)
    {
        List<byte[]> lst = new List<byte[]>(4);

        if (pack == null || mask == null || pack.Length < 1 || mask.Length < 1)

            return lst;

        int start = ByteSearch.IndexOf(pack, mask, 0, pack.Length);

        while (start >= 0)
        {
            // At least one byte must follow the mask, because the byte after it is inspected.
            if (start + mask.Length >= pack.Length) // обрезан стоп-код
                break;

            // When the byte after the mask is 182, everything from here to the end is kept as one
            // final chunk and the search stops.
            if (pack[start + mask.Length] == 182) // это определенный стоп-код - не берем его в кадр
            {
                byte[] packet = new byte[pack.Length - start];
                Buffer.BlockCopy(pack, start, packet, 0, packet.Length);
                lst.Add(packet);

                break;
            }

            int end = ByteSearch.IndexOf(pack, mask, start + mask.Length, pack.Length - start - mask.Length);

            // A result of 0 is treated as not found as well, which is possible here because the
            // search starts after start.
            if (end > 0) // разделено на 2
            {
                byte[] packet = new byte[end - start];
                Buffer.BlockCopy(pack, start, packet, 0, packet.Length);
                lst.Add(packet);
            }
            else // второго не будет
            {
                byte[] packet = new byte[pack.Length - start];
                Buffer.BlockCopy(pack, start, packet, 0, packet.Length);
                lst.Add(packet);
            }

            // When end is not found (a negative value), this assignment ends the loop.
            start = end;
        }

        return lst;

    }

    /// <summary>
    /// Разделение кадра на 2 без первого пакета
    /// </summary>
    public static List<byte[]> SplitAtSequence(byte[] pack, byte[] mask)
    {
        List<byte[]> lst = new List<byte[]>(4);

        if (pack == null || mask == null || pack.Length < 1 || mask.Length < 1)

            return lst;

        int start = ByteSearch.IndexOf(pack, mask, 0, pack.Length);

        while (start >= 0)
        {
            if (start + mask.Length > pack.Length) // обрезан стоп-код
                break;

            int end = ByteSearch.IndexOf(pack, mask, start + mask.Length, pack.Length - start - mask.Length);

            if (end > 0) // разделено на 2
            {
                byte[] packet = new byte[end - start];
                Buffer.BlockCopy(pack, start, packet, 0, packet.Length);
                lst.Add(packet);
            }
            else
            {
                // When the only mask is at offset 0, the original array is added itself, not a
                // copy, so later changes to pack will show in the list.
                if (start == 0) // если нет 2-го заголовка и размер последнего кадра меньше заявленного
                {
                    lst.Add(pack);
                }
                else // второго не будет
                {
                    byte[] packet = new byte[pack.Length - start];
                    Buffer.BlockCopy(pack, start, packet, 0, packet.Length);
                    lst.Add(packet);
                }
            }

            start = end;
        }

        return lst;
    }

    /// <summary>
    /// Разделение кадра на 2 без первого пакета и заменой 1 стоп кода на 0
    /// </summary>
    public static List<byte[]> SplitAtSequenceWithPadding(byte[] pack, byte[] mask)
    {
        List<byte[]> lst = new List<byte[]>(4);

        if (pack == null || mask == null || pack.Length < 1 || mask.Length < 1)

            return lst;

        int start = ByteSearch.IndexOf(pack, mask, 0, pack.Length);

        while (start >= 0)
        {
            if (start + mask.Length > pack.Length) // обрезан стоп-код
                break;

            int end = ByteSearch.IndexOf(pack, mask, start + mask.Length, pack.Length - start - mask.Length);

            if (end > 0) // разделено на 2
            {
                // Each chunk gets one extra leading byte, left at 0, in front of the copied mask
                // and data.
                byte[] packet = new byte[end - start + 1];
                Buffer.BlockCopy(pack, start, packet, 1, packet.Length - 1);
                lst.Add(packet);
            }
            else // второго не будет
            {
                byte[] packet = new byte[pack.Length - start + 1];
                Buffer.BlockCopy(pack, start, packet, 1, packet.Length - 1);
                lst.Add(packet);
            }

            start = end;
        }

        return lst;
    }

    #endregion

}
