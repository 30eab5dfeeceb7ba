using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    /// <summary>
    /// Класс умеет консолидировать фреймы.
    /// </summary>
    public class JpegFrameSplitter
    {
        /// <summary>
        /// 40 MiB, which is 41,943,040 bytes. It is checked only while a packet is incomplete.
        /// </summary>
        private const long MaxPacketSize = 1024*1024*40;
        private long totalLength;
        private List<byte[]> chunks = new List<byte[]>();

        /// <summary>
        /// Сбрасывает все фреймы из пакета.
        /// </summary>
        public void Reset()
        {
            chunks.Clear();
            totalLength = 0;
        }

        /// <summary>
        /// Buffers chunks until c is true, then returns them joined in arrival order and starts
        /// over. A null chunk returns null and changes nothing. Example: chunks of 3 and 5 bytes,
        /// the second with c true, give one 8-byte array.
        /// </summary>
        public byte[] AddChunk(byte[] b, bool c)
        {
            if (b == null )
            {
                return null;
            }
            chunks.Add(b);
            totalLength += b.Length;
            if (c)
            {
                byte[] array = new byte[totalLength];
                int num = 0;
                for (int i = 0; i < chunks.Count; i++)
                {
                    byte[] array2 = chunks[i];
                    Buffer.BlockCopy(array2, 0, array, num, array2.Length);
                    num += array2.Length;
                }
                Reset();
                return array;
            }
            // Past the limit, everything buffered is discarded and the next chunk starts a new
            // packet. The completing chunk itself is never checked, so a result can exceed the
            // limit.
            if (totalLength > MaxPacketSize)
            {
                Reset();
            }
            return null;
        }

        /// <summary>
        /// Бросает исключения.
        /// </summary>
        /// <param name="b">The investigated chunk.</param>
        /// <param name="c">Header.</param>
        public static List<byte[]> SplitAtStartMarkers(byte[] b, byte[] c)
        {
            // Cuts b at each occurrence of c. Bytes before the first marker are dropped and each
            // piece starts with the marker. Null or empty input gives an empty list.
            List<byte[]> list = new List<byte[]>(4);
            if (b == null || c == null || (int)b.Length < 1 || (int)c.Length < 1)
            {
                return list;
            }
            {
                int num1 =
                    ByteArrayExtentions.IndexOf(b, c, 0, (int) b.Length);
                byte[] numArray;
                int num2;
                for (; num1 >= 0; num1 = num2)
                {
                    if (num1 + (int) c.Length > (int) b.Length)
                    {
                        break;
                    }

                    // When the byte after the marker is 182, the rest of b becomes the last piece
                    // and no further markers are searched.
                    if (num1 + (int) c.Length < (int) b.Length && b[num1 + (int) c.Length] == 182)
                    {
                        numArray = new byte[(int) b.Length - num1];
                        Buffer.BlockCopy(b, num1, numArray, 0, (int)numArray.Length);
                        list.Add(numArray);
                        break;
                    }
                    
                    num2 = ByteArrayExtentions.IndexOf(b, c, num1 + (int) c.Length,
                        (int) b.Length - num1 - (int) c.Length);
                    // A later match always lies past num1 + c.Length, so num2 > 0 means found.
                    // Otherwise the piece runs to the end of b, and the negative num2 ends the
                    // loop.
                    if (num2 > 0)
                    {
                        byte[] numArray1 = new byte[num2 - num1];
                        Buffer.BlockCopy(b, num1, numArray1, 0, (int) numArray1.Length);
                        list.Add(numArray1);
                    }
                    else
                    {
                        byte[] numArray2 = new byte[(int) b.Length - num1];
                        Buffer.BlockCopy(b, num1, numArray2, 0, (int)numArray2.Length);
                        list.Add(numArray2);
                    }
                }
            }
            return list;
        }

        public static List<byte[]> SplitFrames(byte[] b, byte[] c)
        {
            // Same cuts without the 182 check. Example: in 20 bytes with a 2-byte marker at 2 and
            // 9, the pieces are 7 and 11 bytes long and the first 2 bytes are dropped.
            List<byte[]> list = new List<byte[]>(4);
            if (b == null || c == null || (int) b.Length < 1 || (int) c.Length < 1)
            {
                return list;
            }
            {
                int num1 =
                    ByteArrayExtentions.IndexOf(b, c, 0, (int) b.Length);
                while (num1 >= 0)
                {
                    if (num1 + (int) c.Length > (int) b.Length)
                    {
                        break;
                    }
                    
                    int num2 = ByteArrayExtentions.IndexOf(b, c, num1 + (int) c.Length,
                        (int) b.Length - num1 - (int) c.Length);
                    if (num2 > 0)
                    {
                        byte[] numArray = new byte[num2 - num1];
                        Buffer.BlockCopy(b, num1, numArray, 0, (int) numArray.Length);
                        list.Add(numArray);
                    }
                    else if (num1 == 0)
                    {
                        // A single marker at offset 0 returns b itself, not a copy, so the caller
                        // shares the array.
                        list.Add(b);
                    }
                    else
                    {
                        byte[] numArray1 = new byte[(int) b.Length - num1];
                        Buffer.BlockCopy(b, num1, numArray1, 0, (int) numArray1.Length);
                        list.Add(numArray1);
                    }
                    num1 = num2;
                }
            }
            return list;
        }

        public static List<byte[]> SplitFramesWithOffset(byte[] b, byte[] c)
        {
            // Same cuts as SplitFrames, but each copied piece gets one leading zero byte before
            // the marker. Example: markers at 0 and 10 in 25 bytes give pieces of 11 and 16 bytes.
            List<byte[]> list = new List<byte[]>(4);
            if (b == null || c == null || (int) b.Length < 1 || (int) c.Length < 1)
            {
                return list;
            }
            {
                int num1 =
                    ByteArrayExtentions.IndexOf(b, c, 0, (int) b.Length);
                while (num1 >= 0)
                {
                    if (num1 + (int) c.Length > (int) b.Length)
                    {
                        break;
                    }
                    int num2 = ByteArrayExtentions.IndexOf(b, c, num1 + (int) c.Length,
                        (int) b.Length - num1 - (int) c.Length);
                    if (num2 > 0)
                    {
                        byte[] numArray = new byte[num2 - num1 + 1];
                        Buffer.BlockCopy(b, num1, numArray, 1, (int) numArray.Length - 1);
                        list.Add(numArray);
                    }
                    else if (num1 == 0)
                    {
                        // As in SplitFrames, this returns b itself, without the leading byte.
                        list.Add(b);
                    }
                    else
                    {
                        byte[] numArray1 = new byte[(int) b.Length - num1 + 1];
                        Buffer.BlockCopy(b, num1, numArray1, 1, (int) numArray1.Length - 1);
                        list.Add(numArray1);
                    }
                    num1 = num2;
                }
            }
            return list;
        }
    }
}
