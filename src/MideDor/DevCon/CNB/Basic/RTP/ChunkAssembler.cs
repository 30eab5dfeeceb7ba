using System;
using System.Collections.Generic;
using MacroscopSDK;
using MideDor.DevCon.CNB.Basic;

namespace MideDor.DevCon.CNB.Basic.RTP {
    /// <summary>
    /// Собирает полученные по сети фрагменты данных в пакеты
    /// и разбивает блоки данных по разделителю.
    /// </summary>
    public class ChunkAssembler {
        /// <summary>
        /// Размер буфера памяти, при котором буфер очищается.
        /// </summary>
        private const long MaxBufferSize = 41943040L;

        /// <summary>
        /// Суммарный размер буфера в памяти.
        /// </summary>
        private long totalSize = 0L;

        /// <summary>
        /// Буфер в памяти для хранения полученных по сети двоичных данных.
        /// </summary>
        private List<byte[]> chunks = new List<byte[]>();

        /// <summary>
        /// Очищает кэш хранившихся данных.
        /// </summary>
        public void Reset() {
            // Dropping the list and the running total together keeps totalSize equal to the sum of
            // the stored chunk lengths.
            chunks.Clear();
            totalSize = 0L;
        }

        /// <summary>
        /// Кэширует полученные по сети данные.
        /// Если flush не задан, фрагмент лишь сохраняется в буфере и метод
        /// возвращает null; при переполнении буфера он очищается.
        /// Если flush задан, из всех накопленных фрагментов собирается
        /// единый пакет, буфер очищается, а пакет возвращается.
        /// </summary>
        /// <param name="chunk">Полученные по сети данные.</param>
        /// <param name="flush">Необходимость выдачи собранного пакета.</param>
        public byte[] AppendChunk(byte[] chunk, bool flush) {
            if (chunk == null)
                return null;

            // The chunk is stored by reference, so the caller must not reuse its array before the
            // flush.
            chunks.Add(chunk);
            totalSize += chunk.Length;

            if (flush) {
                // With flush set, the current chunk is already in the list and becomes the tail of
                // the packet.
                byte[] result = new byte[totalSize];
                int offset = 0;
                for (int i = 0; i < chunks.Count; i++) {
                    byte[] buf = chunks[i];
                    System.Buffer.BlockCopy(buf, 0, result, offset, buf.Length);
                    offset += buf.Length;
                }
                Reset();

                return result;
            }

            // Once more than 40 MiB (41943040 bytes) is buffered without a flush, everything
            // gathered so far is discarded and the next packet starts empty.
            if (totalSize > MaxBufferSize) {
                Reset();
            }

            return null;
        }

        /// <summary>
        /// Анализирует блок данных и разбивает его в список блоков,
        /// каждый из которых начинается с разделителя. Если за разделителем
        /// следует байт 0xB6, остаток данных возвращается одним блоком.
        /// Аргументы:
        /// data - Полученный по сети блок данных.
        /// delimiter - разделитель для поиска фрагментов,
        /// являющихся частями одного блока информации.
        /// 
        /// Возвращаемое значение:
        /// список блоков, на которые разделитель разбивает data.
        /// </summary>
        public static List<byte[]> SplitAtDelimiterWithMarker(byte[] data, byte[] delimiter) {
            // Bytes before the first delimiter are dropped; data with no delimiter at all gives an
            // empty list.
            List<byte[]> result = new List<byte[]>(4);

            if (data == null || delimiter == null || data.Length < 1 || delimiter.Length < 1) {
                return result;
            }

            int position = ByteSearch.IndexOf(data, delimiter, 0, data.Length);

            while (position >= 0) {
                if (position + delimiter.Length > data.Length) {
                    break;
                }
                // A block whose delimiter is followed by 0xB6 ends the split: it and everything
                // after it go into one block, even if more delimiters follow.
                if (position + delimiter.Length < data.Length && data[position + delimiter.Length] == 0xB6) {
                    byte[] tb = new byte[data.Length - position];
                    System.Buffer.BlockCopy(data, position, tb, 0, tb.Length);
                    result.Add(tb);
                    break;
                }
                // The search for the next delimiter starts just past the current one, so a
                // delimiter is never matched twice.
                int index = ByteSearch.IndexOf(data, delimiter, position + delimiter.Length, data.Length - position - delimiter.Length);
                // An index of 0 cannot be a next match here, so the test index > 0 separates
                // "found" from "not found" (negative).
                if (index > 0) {
                    byte[] tb = new byte[index - position];
                    System.Buffer.BlockCopy(data, position, tb, 0, tb.Length);
                    result.Add(tb);
                } else {
                    byte[] tb = new byte[data.Length - position];
                    System.Buffer.BlockCopy(data, position, tb, 0, tb.Length);
                    result.Add(tb);
                }
                // A negative index ends the loop after the tail block has been added.
                position = index;
            }

            return result;
        }

        /// <summary>
        /// Splits data into blocks that each begin with the delimiter; bytes before the first
        /// delimiter are dropped.
        /// </summary>
        public static List<byte[]> SplitByDelimiter(byte[] data, byte[] delimiter) {
            List<byte[]> result = new List<byte[]>(4);

            if (data == null || delimiter == null || data.Length < 1 || delimiter.Length < 1) {
                return result;
            }

            int position = ByteSearch.IndexOf(data, delimiter, 0, data.Length);

            while (position >= 0) {
                if (position + delimiter.Length > data.Length) {
                    break;
                }
                int index = ByteSearch.IndexOf(data, delimiter, position + delimiter.Length, data.Length - position - delimiter.Length);
                if (index > 0) {
                    byte[] tb = new byte[index - position];
                    System.Buffer.BlockCopy(data, position, tb, 0, tb.Length);
                    result.Add(tb);
                } else {
                    if (position == 0) {
                        // When the only delimiter is at the very start, the input array itself is
                        // returned, not a copy.
                        result.Add(data);
                    } else {
                        byte[] tb = new byte[data.Length - position];
                        System.Buffer.BlockCopy(data, position, tb, 0, tb.Length);
                        result.Add(tb);
                    }
                }
                position = index;
            }

            return result;
        }

        /// <summary>
        /// Like SplitByDelimiter, but each copied block gets one zero byte in front of the
        /// delimiter. A 10-byte block becomes 11 bytes.
        /// </summary>
        public static List<byte[]> SplitByDelimiterPadded(byte[] data, byte[] delimiter) {
            List<byte[]> result = new List<byte[]>(4);

            if (data == null || delimiter == null || data.Length < 1 || delimiter.Length < 1) {
                return result;
            }

            int position = ByteSearch.IndexOf(data, delimiter, 0, data.Length);

            while (position >= 0) {
                if (position + delimiter.Length > data.Length) {
                    break;
                }
                int index = ByteSearch.IndexOf(data, delimiter, position + delimiter.Length, data.Length - position - delimiter.Length);
                if (index > 0) {
                    byte[] tb = new byte[index - position + 1];
                    System.Buffer.BlockCopy(data, position, tb, 1, tb.Length - 1);
                    result.Add(tb);
                } else {
                    byte[] tb = new byte[data.Length - position + 1];
                    System.Buffer.BlockCopy(data, position, tb, 1, tb.Length - 1);
                    result.Add(tb);
                }
                position = index;
            }

            return result;
        }
    }
}
